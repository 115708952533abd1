using UnityEngine;

namespace React.Tiles
{
	/// <summary>
	/// A tile that looks the same whatever is around it.
	/// </summary>
	public class BasicTileDefinition : TileDefinition
	{
		[SerializeField]
		private bool _allowEdge = true;
		
		/// <summary>
		/// Gets whether edge tiles may be placed beside this tile.
		/// </summary>
		public bool AllowEdge
		{
			get { return _allowEdge; }
		}
		
		public override GameObject GetTilePrefab(AdjacentTileCollection adjacentTiles, out GridPlacement placement)
		{
			placement = null;
			return DefaultTilePrefab;
		}
	}
}
