using System.Collections.Generic;
using UnityEngine;

namespace React.Tiles {
	/// <summary>
	/// Counts and enumerations here follow the serialized group order, which TileSet relies on for
	/// flat indexing.
	/// </summary>
	public class TileSetLayer : ScriptableObject {

		[SerializeField]
		TileSet _tileSet;

		[SerializeField]
		List<TileGroup> _groups;

		/// <summary>
		///   <para>Gets the tile set that contains this layer.</para>
		/// </summary>
		public TileSet TileSet {
			get {
				return _tileSet;
			}
		}

		/// <summary>
		///   <para>Gets a collection of all groups.</para>
		/// </summary>
		public IEnumerable<TileGroup> Groups {
			get {
				foreach (var group in _groups) {
					yield return group;
				}
			}
		}

		/// <summary>
		///   <para>Gets the number of groups in this layer.</para>
		/// </summary>
		public int GroupCount {
			get { return _groups.Count; }
		}

		/// <summary>
		///   <para>Gets a collection of all edge tiles.</para>
		/// </summary>
		public IEnumerable<EdgeTileDefinition> EdgeTiles {
			get {
				foreach (var group in _groups) {
					foreach (var edgeTile in group.EdgeTiles) {
						yield return edgeTile;
					}
				}
			}
		}

		/// <summary>
		///   <para>Gets the total number of edge tiles.</para>
		/// </summary>
		public int EdgeTileCount {
			get {
				int count = 0;

				foreach (var group in _groups) {
					count += group.EdgeTileCount;
				}

				return count;
			}
		}

	}
}
