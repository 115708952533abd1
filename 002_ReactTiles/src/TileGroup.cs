using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace React.Tiles
{
	/// <summary>
	/// A group of tile definitions in a tile set layer. Its edge tiles are the edge tile
	/// definitions among its tiles, in the same order.
	/// </summary>
	public class TileGroup : ScriptableObject
	{
		[SerializeField]
		private TileSetLayer _layer;
		
		[SerializeField]
		private List<TileDefinition> _tiles;
		
		[SerializeField]
		private TileDefinition _defaultTile;
		
		/// <summary>
		/// Gets the layer that contains this group.
		/// </summary>
		public TileSetLayer Layer
		{
			get { return _layer; }
		}
		
		public IEnumerable<TileDefinition> Tiles
		{
			get { return _tiles; }
		}
		
		public int TileCount
		{
			get { return _tiles.Count; }
		}
		
		public TileDefinition GetTile(int index)
		{
			return _tiles[index];
		}
		
		public IEnumerable<EdgeTileDefinition> EdgeTiles
		{
			get { return _tiles.OfType<EdgeTileDefinition>(); }
		}
		
		public int EdgeTileCount
		{
			get { return EdgeTiles.Count(); }
		}
		
		public EdgeTileDefinition GetEdgeTile(int index)
		{
			return EdgeTiles.ElementAt(index);
		}
		
		/// <summary>
		/// Gets the tile that a big tile of this group breaks down into when part of it is
		/// cleared, or null if big tiles are cleared whole.
		/// </summary>
		public TileDefinition DefaultTile
		{
			get { return _defaultTile; }
		}
	}
}
