using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace React.Tiles
{
	/// <summary>
	/// A set of edge tiles that are placed around the tiles using this edging. The tile map
	/// keeps one for each set and shares it between tiles.
	/// </summary>
	public class TileEdging : MonoBehaviour, IEnumerable<EdgeTileDefinition>
	{
		[SerializeField]
		private List<EdgeTileDefinition> _edges;
		
		public int EdgeCount
		{
			get { return _edges.Count; }
		}
		
		public void Initialize(IEnumerable<EdgeTileDefinition> edges)
		{
			_edges = new List<EdgeTileDefinition>(edges);
		}
		
		public bool Contains(EdgeTileDefinition edge)
		{
			return _edges.Contains(edge);
		}
		
		public IEnumerator<EdgeTileDefinition> GetEnumerator()
		{
			return _edges.GetEnumerator();
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
