using UnityEngine;

namespace React.Tiles
{
	/// <summary>
	/// A tile placed on the edge between two cells, where one cell holds a tile of the layer it
	/// edges around and the other is open.
	/// </summary>
	public class EdgeTileDefinition : TileDefinition
	{
		[SerializeField]
		private TileSetLayer _useAroundTilesOnLayer;
		
		/// <summary>
		/// Gets the layer whose tiles this edge tile is placed around.
		/// </summary>
		public TileSetLayer UseAroundTilesOnLayer
		{
			get { return _useAroundTilesOnLayer; }
		}
		
		public override GameObject GetTilePrefab(AdjacentTileCollection adjacentTiles, out GridPlacement placement)
		{
			// The prefab is made for a tile below it, open above. Each quarter turn moves the open
			// side clockwise seen from above: up, right, down, left.
			int rotateTimes;
			
			if (adjacentTiles.Down != null && adjacentTiles.Up == null)
				rotateTimes = 0;
			else if (adjacentTiles.Left != null && adjacentTiles.Right == null)
				rotateTimes = 1;
			else if (adjacentTiles.Up != null && adjacentTiles.Down == null)
				rotateTimes = 2;
			else if (adjacentTiles.Right != null && adjacentTiles.Left == null)
				rotateTimes = 3;
			else
			{
				// No single open side, so the tile keeps its placement
				placement = null;
				return DefaultTilePrefab;
			}
			
			placement = new GridPlacement((Point3)adjacentTiles.GridPosition, rotateTimes, false);
			return DefaultTilePrefab;
		}
	}
}
