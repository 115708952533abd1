using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace React.Tiles {


	/// <summary>
	///   <para>A layer of a tile map holding the tiles that were placed from a single
	///   tile set layer. The layer keeps track of which tile occupies each grid position.</para>
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("")]
	public class TileMapLayer : MonoBehaviour, IEnumerable<Tile> {

		[SerializeField]
		private TileSetLayer _tileSetLayer;

		[SerializeField]
		private List<Tile> _tilesInternal;

		private TileMap _tileMap;

		/// <summary>
		///   <para>Gets the collection of tiles that make up the tile map.</para>
		/// </summary>
		public IEnumerable<Tile> Tiles {
			get {
				foreach (var tile in TilesInternal) {
					yield return tile;
				}
			}
		}

		/// <summary>
		///   <para>Gets the number tiles included in the map.</para>
		/// </summary>
		public int TileCount {
			get { return TilesInternal.Count; }
		}

		private List<Tile> TilesInternal {
			get { return _tilesInternal; }
		}

		private Dictionary<Point2, Tile> TilesByGridPosition { get; set; }

		/// <summary>
		///   <para>Gets the TileSetLayer object that was used to create this tile map layer.</para>
		/// </summary>
		public TileSetLayer TileSetLayer {
			get { return _tileSetLayer; }
		}
		
		
		public event EventHandler<ObjectChangingEventArgs> ObjectChanging;
		
		public InstantiateCallback Instantiate { get; set; }
		public DestroyCallback Destroy { get; set; }
		
		private TileMap TileMap {
			get {
				if (_tileMap == null) {
					_tileMap = GetComponent<TileMap>();
				
					if (_tileMap == null) {
						throw new System.InvalidOperationException("Couldn't find the tile map associated with this tile map layer.");
					}
				}

				return _tileMap;
			}
		}

		/// <summary>
		///   <para>Occurs after a tile is placed on the map by programmatic means, such as
		///   using the PlaceTile method.</para>
		/// </summary>
		public event EventHandler<TileEventArgs> TilePlaced;

		/// <summary>
		///   <para>Occurs after a tile is cleared from the map by programmatic means, such
		///   as using the ClearTile method. If tiles are cleared globally using the Clear
		///   method, one event is raised for each tile that is deleted.</para>
		/// </summary>
		public event EventHandler<TileEventArgs> TileCleared;

		/// <summary>
		/// Resets the tile list; any tiles already held are dropped without being destroyed, so
		/// call this only on a fresh layer.
		/// </summary>
		public void Initialize( TileSetLayer tileSetLayer ) {
			_tileSetLayer = tileSetLayer;
			_tilesInternal = new List<Tile>();
		}

		protected virtual void Start() {
		}

		/// <summary>
		/// Rebuilds the position lookup from the tile list. Tiles with no definition are destroyed
		/// and dropped from the list; when two tiles cover one position, the first in list order
		/// keeps it.
		/// </summary>
		private void SynchronizeTilesByGridPosition( bool logErrors = true ) {
			if (TilesByGridPosition == null) {
				TilesByGridPosition = new Dictionary<Point2,Tile>();
			} else {
				TilesByGridPosition.Clear();
			}

			List<Tile> invalid = null;

			foreach (var tile in TilesInternal) {
				if (tile.Definition == null) {
					if (logErrors) {
						Debug.LogError("A tile is missing its definition.");
					}

					if (tile.InstantiatedTile != null) {
						tile.Destroy(this.Destroy);
					}

					if (invalid == null) {
						invalid = new List<Tile>();
					}

					invalid.Add(tile);

					continue;
				}
				
				foreach (var gridPos in tile.GridArea) {
					try {
						TilesByGridPosition.Add(gridPos, tile);
					} catch (ArgumentException) {
						if (logErrors) {
							Debug.LogWarning("More than one tile is at the same grid position.");
						}
					}
				}
			}

			// Removal waits until after the loop because changing TilesInternal while iterating it
			// would throw.
			if (invalid != null) {
				foreach (var t in invalid) {
					TilesInternal.Remove(t);
				}
			}
		}

		/// <summary>
		/// Cheap check run at the start of each public operation: it fills in the default
		/// instantiate and destroy callbacks and builds the position lookup only if it doesn't
		/// exist yet, since it isn't serialized.
		/// </summary>
		private void QuickValidate( bool logErrors = true ) {
			if (Instantiate == null) {
				Instantiate = UnityEngine.Object.Instantiate;
			}

			if (Destroy == null) {
				Destroy = UnityEngine.Object.Destroy;
			}
			
			if (TilesByGridPosition == null) {
				SynchronizeTilesByGridPosition(logErrors);
			}
		}
		
		/// <summary>
		///   <para>Validates the settings in the tile map immediately to make sure the tiles exist
		///   and that the grid position mapping is valid. Normally, there is no reason to call
		///   this method because it is called automatically, and the behavior that it produces
		///   is predictable. Calling it manually may be necessary in special circumstances, such
		///   as a problem with instantiating tiles.</para>
		/// </summary>
		public void DeepValidate( bool logErrors = true ) {
			// QuickValidate may already have built the lookup, but it is rebuilt here so any tiles
			// whose definition has gone missing are purged before the checks below.
			QuickValidate(logErrors);
			
			SynchronizeTilesByGridPosition(logErrors);

			var bogusTiles = new List<Tile>();
			bool shouldUpdate = false;

			foreach (var tile in TilesInternal) {
				// Make sure the tile is not invalid
				
				bool valid = true;

				if (tile.Definition == null) {
					if (logErrors) {
						Debug.LogError("Missing tile definition.", tile.InstantiatedTile);
					}
					valid = false;
				}
				else if (tile.Placement == null) {
					if (logErrors) {
						Debug.LogError("Missing tile placement.", tile.Definition);
					}
					
					valid = false;
				}
				else if (tile.Edging == null) {
					if (logErrors) {
						Debug.LogError("Missing tile edging.", tile.Definition);
					}
					
					valid = false;
				}

				// Make sure the instantiated tile exists
				
				else if (tile.InstantiatedTile == null) {
					if (logErrors) {
						Debug.LogWarning("Missing instantiated tile; instantiating it now.");
					}
					
					// Only a missing instance is rebuilt; the tile stays in the list and is still
					// counted as valid.
					InstantiateMissingTile(tile);
				}
				else if (tile.Definition.HideInHierarchy) {
					tile.InstantiatedTile.hideFlags = HideFlags.HideInHierarchy;
				}
				else if (!tile.Definition.HideInHierarchy) {
					tile.InstantiatedTile.hideFlags = HideFlags.None;
				}



				
				// Make sure each grid position points to the respective tile

				foreach (var gridPos in tile.GridArea) {
					Tile existingTile;
					
					// A mismatch means another tile claimed this position first, so the lookup is
					// rebuilt after the loop rather than changed while iterating.
					if (TilesByGridPosition.TryGetValue(gridPos, out existingTile)) {
						if (existingTile != tile) {
							if (logErrors) {
								Debug.LogWarning("Tile at grid position doesn't match tile from list.");
							}
							
							shouldUpdate = true;
						}
					}
				}

				if (!valid) {
					bogusTiles.Add(tile);
				}
			}

			// Bogus tiles are collected first and removed after the loop so TilesInternal isn't
			// changed while it is enumerated.
			if (bogusTiles.Count > 0) {
				// Some tiles were bogus, so remove them.
				
				foreach (var tile in bogusTiles) {
					if (tile.InstantiatedTile != null) {
						tile.Destroy(this.Destroy);
					}
					
					TilesInternal.Remove(tile);
				}

				SynchronizeTilesByGridPosition(true);
			} else if (shouldUpdate) {
				SynchronizeTilesByGridPosition(true);
			}
		}

		/// <summary>
		/// DeepValidate is deferred one frame through a coroutine, because OnValidate runs during
		/// serialization and inactive objects can't start coroutines.
		/// </summary>
		protected virtual void OnValidate() {
			if (gameObject.activeInHierarchy) {
				StartCoroutine(DeepValidateDelayed());
			}
		}

		IEnumerator DeepValidateDelayed() {
			yield return null;
			
			DeepValidate(true);
		}

		private void InstantiateMissingTile( Tile tile ) {
			try {
				// Failures are logged and swallowed so one broken tile doesn't stop validation of
				// the rest; the tile keeps a null instance.
				tile.InstantiateTile(TileMap.GetAdjacentTiles(tile), TileMap.TileParent, TileSetLayer.TileSet.WorldGridSize, Instantiate);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		/// <summary>
		///   <para>Places the tile on the map, clearing any tiles there are at the same grid position in
		///   the process.</para>
		/// </summary>
		/// <param name="tile">The tile that will be placed on the map.</param>
		/// <returns>True if the tile was successfully placed, otherwise false. Tile will return false
		/// if it would place a duplicate tile.</returns>
		public bool PlaceTile( Tile tile ) {
			if (tile == null) {
				throw new ArgumentNullException("tile");
			}

			if (tile.Definition == null) {
				throw new ArgumentException("Tile doesn't have a definition.");
			}
			
			if (tile.Placement == null) {
				throw new ArgumentException("Tile doesn't have a placement.");
			}
			
			if (tile.Edging == null) {
				throw new ArgumentException("Tile doesn't have an edging.");
			}
			
			if (tile.InstantiatedTile != null) {
				throw new ArgumentException("Tile shouldn't have been instantiated in the scene.");
			}
			
			QuickValidate(true);
			

			// If it's the same as an existing tile don't place it, but return false
			
			Tile existingTile;
			AdjacentTileCollection adjacents = TileMap.GetAdjacentTiles(tile);
			
			GridPlacement neededPlacement;
			GameObject instantiatedTilePrefab;
			
			if (
				TilesByGridPosition.TryGetValue((Point2)tile.Placement.GridPosition, out existingTile)
			) {
				// Adjacent tiles decide the prefab and placement, so an equal definition can still
				// give a different look and be placed again.
				instantiatedTilePrefab = tile.Definition.GetTilePrefab(adjacents, out neededPlacement);

				if (neededPlacement != null) {
					if (
						tile.Definition == existingTile.Definition &&
						neededPlacement.RotateTimes == existingTile.Placement.RotateTimes &&
						neededPlacement.IsFlipped == existingTile.Placement.IsFlipped &&
						tile.Edging == existingTile.Edging &&
						instantiatedTilePrefab == existingTile.InstantiatedTilePrefab
					) {
						return false;
					}
				} else {
					if (tile == existingTile && instantiatedTilePrefab == existingTile.InstantiatedTilePrefab) {
						return false;
					}
				}
			}



			// Clear any existing tile and place the new tile in the tile map
			
			bool shouldRaiseEvent = false;
			
			// Each cell covered by the new tile is cleared first; ClearTile may break down big
			// tiles that overlap only partly.
			foreach (var gridPos in tile.GridArea) {
				if (ClearTile(gridPos) != null) {
					shouldRaiseEvent = true;
				}
				
				try {
					TilesByGridPosition.Add(gridPos, tile);
				} catch (ArgumentException) {
					Debug.LogError("A tile wasn't properly cleared before setting a new tile.");
				}
			}
			
			// ClearTile already raised ObjectChanging when it removed anything, so it is raised
			// here only when nothing was cleared, giving one notification per placement.
			if (!shouldRaiseEvent) {
				OnObjectChanging();
			}

			// Instantiation comes after the lookup is updated but before the tile joins the list,
			// so an exception here leaves the grid positions pointing at a tile not in the list.
			tile.InstantiateTile(adjacents, TileMap.TileParent, TileSetLayer.TileSet.WorldGridSize, this.Instantiate);
			
			TilesInternal.Add(tile);
			
			OnTilePlaced(new TileEventArgs(tile));
			
			return true;
		}

		/// <summary>
		///   <para>Gets the tile at the specified grid position.</para>
		/// </summary>
		/// <returns>The tile at the position, or null if there isn't a tile there.</returns>
		public Tile GetTile( Point2 gridPosition ) {
			if (gridPosition == null) {
				throw new ArgumentNullException("gridPosition");
			}
			
			QuickValidate(true);
			
			Tile value;

			TilesByGridPosition.TryGetValue(gridPosition, out value);

			return value;
		}

		/// <summary>
		///   <para>Gets a collection of tile definitions that are adjacent to the tile in all
		///   directions.</para>
		/// </summary>
		public AdjacentTileCollection GetAdjacentTiles( Tile tileRelativeTo ) {
			if (tileRelativeTo == null) {
				throw new ArgumentNullException("aroundTile");
			}
			
			QuickValidate(true);
			
			int minX, maxX, minY, maxY;
			
			tileRelativeTo.GetGridMinMax(out minX, out maxX, out minY, out maxY);

			// Adjacency is computed from the tile's lower-left cell, e.g. a tile covering (2,3) to
			// (3,4) is looked up from (2,3).
			var collection = new AdjacentTileCollection(new Point2(minX, minY), TilesByGridPosition);
			
			return collection;
		}

		/// <summary>
		///   <para>Clears any tile there is at the specified grid position. Also, this will
		///   break down large tiles into smaller sections if the default tile is specified.</para>
		/// </summary>
		/// <returns>The instantiated tile that was cleared at that position, or null if
		/// there was no tile there.</returns>
		public Tile ClearTile( Point2 gridPosition ) {
			if (gridPosition == null) {
				throw new ArgumentNullException("gridPosition");
			}
			
			QuickValidate(true);
			
			Tile tile;

			if (TilesByGridPosition.TryGetValue(gridPosition, out tile)) {
				OnObjectChanging();

				// If it's a big tile and has a default defined in the definition, clearing
				// a section of it breaks it apart so it is composed of smaller sections

				if (tile.Definition.IsBigTile && tile.Definition.Group.DefaultTile != null) {
					// After breaking down, the lookup maps each cell to a new small tile, so the
					// local tile is fetched again to clear just that piece.
					BreakDownTile(tile);

					try {
						tile = TilesByGridPosition[gridPosition];
					} catch (KeyNotFoundException) {
						Debug.LogError("Couldn't find a part of a tile after breaking it down.");
						return null;
					}
				}

				// Remove the tile from the internal list
			
				tile.Destroy(this.Destroy);
			
				TilesInternal.Remove(tile);

				// The tile we clicked on may have been broken down into other smaller tiles,
				// in which case we should only remove that one part from the position mappings.
				// If not, we should remove the whole section of the tile.

				if (!tile.Definition.IsBigTile || tile.Definition.Group.DefaultTile != null) {
					TilesByGridPosition.Remove(gridPosition);
				}
				else {
					foreach (var gridPos in tile.GridArea) {
						TilesByGridPosition.Remove(gridPos);
					}

					TileMap.ApplyEdgingAroundTile(tile);
				}

				OnTileCleared(new TileEventArgs(tile));
				
				return tile;
			}

			return null;
		}

		/// <summary>
		///   <para>Enables a tile at the position.</para>
		/// </summary>
		public void EnableTile( Point2 gridPosition ) {
			if (gridPosition == null) {
				throw new ArgumentNullException("gridPosition");
			}
			
			QuickValidate(true);
			
			Tile tile;

			if (TilesByGridPosition.TryGetValue(gridPosition, out tile)) {
				// Throws if the tile at this position has no instantiated object.
				tile.InstantiatedTile.gameObject.SetActive(true);
			}
		}

		/// <summary>
		///   <para>Disables a tile instance at a position.</para>
		/// </summary>
		public Tile DisableTile( Point2 gridPosition ) {
			if (gridPosition == null) {
				throw new ArgumentNullException("gridPosition");
			}
			
			QuickValidate(true);
			
			Tile tile;

			// Returns null when there is no tile or it is already inactive, so callers get back
			// only tiles this call actually disabled.
			if (TilesByGridPosition.TryGetValue(gridPosition, out tile) && tile.InstantiatedTile.gameObject.activeSelf) {
				tile.InstantiatedTile.gameObject.SetActive(false);

				return tile;
			}

			return null;
		}

		private void BreakDownTile( Tile tile ) {
			var defaultTile = tile.Definition.Group.DefaultTile;

			if (tile == null) {
				throw new ArgumentNullException("tile");
			}

			if (!tile.Definition.IsBigTile) {
				throw new ArgumentException("Shouldn't break down a tile that is 1x1.");
			}

			if (defaultTile == null) {
				throw new ArgumentException("Shouldn't break down a tile that doesn't have a default tile.");
			}

			QuickValidate(true);

			// Remove the big tile from the internal list
			
			TilesInternal.Remove(tile);
			
			tile.Destroy(this.Destroy);

			// Put small tiles in its place

			foreach (var gridPos in tile.GridArea) {
				// Each small tile takes one cell of the big tile's area, unrotated and unflipped,
				// and keeps its edging.
				var placement = new GridPlacement((Point3)gridPos, RotationAmount.None, false);
				
				Tile smallTile = null;
				
				try {
					smallTile = new Tile(defaultTile, placement, tile.Edging);
					// Adjacents are passed as null, so small tiles are built without neighbor
					// matching.
					smallTile.InstantiateTile(null, TileMap.TileParent, TileSetLayer.TileSet.WorldGridSize, this.Instantiate);
				} catch (Exception e) {
					Debug.LogException(e);

					if (smallTile != null && smallTile.InstantiatedTile != null) {
						smallTile.Destroy(this.Destroy);
					}
				}

				// The entry is written even when creation failed, so a cell can map to a null tile
				// or one with no instance.
				TilesByGridPosition[gridPos] = smallTile;
				TilesInternal.Add(smallTile);
			}
		}

		/// <summary>
		///   <para>Destroys all the tiles and resets the tile map.</para>
		/// </summary>
		public void Clear() {
			QuickValidate(true);
			
			OnObjectChanging();
			
			// Have the internal tiles deleted manually so we can call the event for each
			foreach (var t in TilesInternal) {
				t.Destroy(this.Destroy);
				
				OnTileCleared(new TileEventArgs(t));
			}
			
			TilesInternal.Clear();
			
			TilesByGridPosition.Clear();
		}

		public IEnumerator<Tile> GetEnumerator() {
			return TilesInternal.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		protected virtual void OnObjectChanging() {
			var e = ObjectChanging;
			
			if (e != null) {
				// Exceptions from ObjectChanging handlers are logged and swallowed; TilePlaced and
				// TileCleared handler exceptions still reach the caller.
				try {
					e(this, new ObjectChangingEventArgs(this));
				} catch (Exception ex) {
					Debug.LogException(ex);
				}
			}
		}

		protected virtual void OnTilePlaced( TileEventArgs e ) {
			var ev = TilePlaced;
			
			if (ev != null) {
				ev(this, e);
			}
		}

		protected virtual void OnTileCleared( TileEventArgs e ) {
			var ev = TileCleared;
			
			if (ev != null) {
				ev(this, e);
			}
		}
	}

}
