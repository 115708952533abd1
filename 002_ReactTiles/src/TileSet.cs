using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace React.Tiles {

	public class TileSet : ScriptableObject {

		[SerializeField]
		Vector2 _worldGridSize = Vector2.one;

		[SerializeField]
		List<TileSetLayer> _layers;

		[SerializeField]
		int _revision;

		public Vector2 WorldGridSize {
			get {
				return _worldGridSize;
			}
		}

		/// <summary>
		///   <para>Gets a collection of all tiles in the set.</para>
		/// </summary>
		public IEnumerable<TileDefinition> Tiles {
			get {
				foreach (var layer in Layers) {
					foreach (var group in layer.Groups) {
						foreach (var tile in group.Tiles) {
							yield return tile;
						}
					}
				}
			}
		}

		/// <summary>
		///   <para>Gets the total number of tiles in the set.</para>
		/// </summary>
		public int TileCount {
			get {
				int count = 0;

				foreach (var layer in Layers) {
					foreach (var group in layer.Groups) {
						count += group.TileCount;
					}
				}

				return count;
			}
		}

		/// <summary>
		///   <para>Gets a collection of all layers.</para>
		/// </summary>
		public IEnumerable<TileSetLayer> Layers {
			get {
				foreach (var layer in _layers) {
					yield return layer;
				}
			}
		}

		/// <summary>
		///   <para>Gets the number of layers in the set.</para>
		/// </summary>
		public int LayerCount {
			get { return _layers.Count; }
		}

		/// <summary>
		///   <para>Gets a collection of all edge tiles in the set.</para>
		/// </summary>
		public IEnumerable<EdgeTileDefinition> EdgeTiles {
			get {
				foreach (var layer in _layers) {
					foreach (var group in layer.Groups) {
						foreach (var edgeTile in group.EdgeTiles) {
							yield return edgeTile;
						}
					}
				}
			}
		}

		/// <summary>
		///   <para>Gets the total number of edge tiles in the set.</para>
		/// </summary>
		public int EdgeTileCount {
			get {
				int count = 0;

				foreach (var layer in _layers) {
					foreach (var group in layer.Groups) {
						count += group.EdgeTileCount;
					}
				}

				return count;
			}
		}

		/// <summary>
		///   <para>Gets or sets the revision number of the tile set.</para>
		/// </summary>
		public int Revision {
			get { return _revision; }
			set { _revision = value; }
		}

		/// <summary>
		/// Flat index of an edge tile across all layers and groups in order; -1 if absent.
		/// GetEdgeTile uses the same ordering.
		/// </summary>
		public int IndexOf( EdgeTileDefinition edge ) {
			int index = 0;

			foreach (var layer in _layers) {
				foreach (var group in layer.Groups) {
					foreach (var e in group.EdgeTiles) {
						if (e == edge) {
							return index;
						}

						index++;
					}
				}
			}

			return -1;
		}
		
		/// <summary>
		/// Returns the first layer having a group that contains the tile, or null.
		/// </summary>
		public TileSetLayer GetLayer( TileDefinition tile ) {
			return _layers
				.SelectMany(layer => layer.Groups, (TileSetLayer layer, TileGroup group) => new { layer, group })
				.Where(e => e.group.Tiles.Contains(tile))
				.Select(e => e.layer)
				.FirstOrDefault();
		}

		/// <summary>
		/// Maps a flat index to a group by running totals. With groups of 3 and 5 tiles, index 4
		/// passes the first group (total 3), reaches a total of 8 in the second, and resolves to
		/// tile 4 - 3 = 1 there.
		/// </summary>
		public TileDefinition GetTile( int index ) {
			if (index < 0) {
				throw new System.IndexOutOfRangeException();
			}

			int cumulativeIndex = 0;
			int nextIndex = 0;

			foreach (var layer in Layers) {
				foreach (var group in layer.Groups) {
					nextIndex += group.TileCount;

					// A strict comparison makes index equal to the running total fall into the
					// next group; empty groups are skipped.
					if (nextIndex > index) {
						return group.GetTile(index - cumulativeIndex);
					}
					
					cumulativeIndex = nextIndex;
				}
			}

			throw new System.IndexOutOfRangeException();
		}

		/// <summary>
		/// Same running-total lookup as GetTile, over edge tile counts.
		/// </summary>
		public EdgeTileDefinition GetEdgeTile( int index ) {
			if (index < 0) {
				throw new System.IndexOutOfRangeException();
			}
			
			int cumulativeIndex = 0;
			int nextIndex = 0;
			
			foreach (var layer in Layers) {
				foreach (var group in layer.Groups) {
					nextIndex += group.EdgeTileCount;
					
					if (nextIndex > index) {
						return group.GetEdgeTile(index - cumulativeIndex);
					}
					
					cumulativeIndex = nextIndex;
				}
			}
			
			throw new System.IndexOutOfRangeException();
		}

	}

}
