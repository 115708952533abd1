using UnityEngine;

namespace React.Tiles
{
	/// <summary>
	/// A kind of tile in a tile set's group: its size on the grid, and the prefab it is built
	/// from, which may depend on the tiles around it.
	/// </summary>
	public abstract class TileDefinition : ScriptableObject
	{
		[SerializeField]
		private TileGroup _group;
		
		[SerializeField]
		private GameObject _defaultTilePrefab;
		
		[SerializeField]
		private bool _hideInHierarchy;
		
		[SerializeField]
		private int _gridWidth = 1;
		
		[SerializeField]
		private int _gridHeight = 1;
		
		/// <summary>
		/// Gets the group that this tile belongs to.
		/// </summary>
		public TileGroup Group
		{
			get { return _group; }
		}
		
		/// <summary>
		/// Gets the prefab used when no adjacent tiles are known.
		/// </summary>
		public GameObject DefaultTilePrefab
		{
			get { return _defaultTilePrefab; }
		}
		
		/// <summary>
		/// Gets whether the instantiated tiles are hidden in the hierarchy.
		/// </summary>
		public bool HideInHierarchy
		{
			get { return _hideInHierarchy; }
		}
		
		/// <summary>
		/// Gets the width in cells.
		/// </summary>
		public int GridWidth
		{
			get { return _gridWidth; }
		}
		
		/// <summary>
		/// Gets the height in cells.
		/// </summary>
		public int GridHeight
		{
			get { return _gridHeight; }
		}
		
		/// <summary>
		/// Gets whether the tile covers more than one cell.
		/// </summary>
		public bool IsBigTile
		{
			get { return GridWidth > 1 || GridHeight > 1; }
		}
		
		/// <summary>
		/// Gets the prefab for a tile with the specified adjacent tiles.
		/// </summary>
		/// <param name='adjacentTiles'>
		/// The tiles around the tile.
		/// </param>
		/// <param name='placement'>
		/// The rotation and flip the prefab needs, or null to keep the tile's own placement.
		/// </param>
		public abstract GameObject GetTilePrefab(AdjacentTileCollection adjacentTiles, out GridPlacement placement);
	}
}
