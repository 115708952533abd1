using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace React.Tiles
{
	/// <summary>
	/// A tile map.
	/// </summary>
	[ExecuteInEditMode]
	public class TileMap : MonoBehaviour
	{
		/// <summary>
		/// Occurs when an object is changing, such as a tile being added, removed, enabled and
		/// disabled, or the definition of a tile being swapped for another definition in
		/// one-to-one tile maps.
		/// </summary>
		public event EventHandler<ObjectChangingEventArgs> ObjectChanging;
		
		/// <summary>
		/// Occurs when a tile is placed.
		/// </summary>
		public event EventHandler<TileEventArgs> TilePlaced;
		
		/// <summary>
		/// Occurs when a tile is cleared.
		/// </summary>
		public event EventHandler<TileEventArgs> TileCleared;
		
		[HideInInspector]
		[SerializeField]
		private TileSet _tileSet;

		[SerializeField]
		private Transform _tileParent;

		[SerializeField]
		[HideInInspector]
		private List<TileMapLayer> _layers;
		
		[HideInInspector]
		[SerializeField]
		private List<TileEdging> _edgings;
		
		[SerializeField]
		[HideInInspector]
		private int _version;
		
		[SerializeField]
		[HideInInspector]
		private int _tileSetRevision;

		private InstantiateCallback _instantiate;
		private DestroyCallback _destroy;
		
		/// <summary>
		/// Gets the tile set that this tile map is for.
		/// </summary>
		/// <value>
		/// The tile set.
		/// </value>
		public TileSet TileSet
		{
			get { return _tileSet; }
		}
		
		/// <summary>
		/// Gets the tile parent, which is where tiles are instantiated as children of.
		/// </summary>
		/// <value>
		/// The tile parent.
		/// </value>
		public Transform TileParent
		{
			get { return _tileParent == null ? transform : _tileParent; }
		}
		
		/// <summary>
		/// Gets the empty tile edging.
		/// </summary>
		/// <value>
		/// The empty edging.
		/// </value>
		public TileEdging EmptyEdging
		{
			// An empty index list always resolves to the same cached edging with no edges, and
			// creates that edging on first use.
			get { return GetEdging(new List<int>()); }
		}
		
		private List<TileMapLayer> Layers
		{
			get { return _layers; }
		}
		
		private Dictionary<TileSetLayer, TileMapLayer> LayersByTileSetLayer
		{
			get;
			set;
		}
		
		/// <summary>
		/// Gets or sets the instantiate function, which is used for instantiating tiles.
		/// </summary>
		/// <value>
		/// The instantiate function.
		/// </value>
		public InstantiateCallback Instantiate
		{
			get
			{
				return _instantiate;
			}
			
			set
			{
				_instantiate = value;
				
				// Existing layers receive the new callback. Layers created later get it in
				// GetMapLayer.
				foreach (TileMapLayer layer in Layers)
					layer.Instantiate = value;
			}
		}

		/// <summary>
		/// Gets or sets the destroy function, which is used for destroying tiles.
		/// </summary>
		/// <value>
		/// The destroy function.
		/// </value>
		public DestroyCallback Destroy
		{
			get
			{
				return _destroy;
			}
			
			set
			{
				_destroy = value;
				
				foreach (TileMapLayer layer in Layers)
					layer.Destroy = value;
			}
		}
		
		public int TileSetRevision
		{
			get { return _tileSetRevision; }
			set { _tileSetRevision = value; }
		}

		// Called when the tile map is first added as a component or menu
		// item with the tile map is used.
		protected virtual void Reset()
		{
			// Existing tiles are cleared before the layer list is replaced. Without this, their
			// instances would remain in the scene.
			if (Layers != null)
			{
				foreach (TileMapLayer layer in Layers)
					layer.Clear();
			}

			// Try to find a new tile set object if possible
			var tileSets = Resources.FindObjectsOfTypeAll<TileSet>();

			if (tileSets.Length == 0)
			{
				_tileSet = null;
			}
			else
			{
				// Ignore the sample tile set in the ReactEd project if possible
				if (tileSets.Length == 1 || tileSets[0].name != "SampleTileSet")
					_tileSet = tileSets[0];
				else
					_tileSet = tileSets[1];
			}
			
			if (_tileSet != null)
				TileSetRevision = _tileSet.Revision;
			
			_tileParent = null;
			_layers = new List<TileMapLayer>();
		}
		
		protected virtual void OnEnable()
		{
			// Serialized data may have no list yet, for example before Reset has run. A null list
			// would make the loops below throw.
			if (Layers == null)
				_layers = new List<TileMapLayer>();
			
			foreach (TileMapLayer layer in Layers)
			{
				layer.ObjectChanging += Layer_ObjectChanging;
				layer.TilePlaced += Layer_TilePlaced;
				layer.TileCleared += Layer_TileCleared;
			}
		}
		
		protected virtual void OnDisable()
		{
			foreach (TileMapLayer layer in Layers)
			{
				layer.ObjectChanging -= Layer_ObjectChanging;
				layer.TilePlaced -= Layer_TilePlaced;
				layer.TileCleared -= Layer_TileCleared;
			}
		}
		
		private void InitializeLayersByTileSetLayer()
		{
			LayersByTileSetLayer = new Dictionary<TileSetLayer, TileMapLayer>();
			foreach (TileMapLayer layer in _layers)
			{
				// This throws if two serialized layers share the same TileSetLayer, because
				// Dictionary.Add rejects duplicate keys.
				LayersByTileSetLayer.Add(layer.TileSetLayer, layer);
			}	
		}
		
		private void Validate()
		{
			// Automatically handle issues with the dictionaries of layers and edging
			if (LayersByTileSetLayer == null || Layers.Count != LayersByTileSetLayer.Count)
			{
				InitializeLayersByTileSetLayer();
			}
		}
		
		// Called when a property is changed in the inspector
		protected virtual void OnValidate()
		{
			Validate();
		}
		
		/// <summary>
		/// Validates the layers.
		/// </summary>
		public void ValidateLayers()
		{
			foreach (TileMapLayer layer in Layers)
				layer.DeepValidate(false);
		}
		
		/// <summary>
		/// Places the tile on the tile map.
		/// </summary>
		/// <param name='tile'>
		/// The tile to be placed.
		/// </param>
		/// <exception cref='ArgumentException'>
		/// The tile isn't valid for the tile set, such as not belonging to a group.
		/// </exception>
		/// <exception cref='ArgumentNullException'>
		/// The tile is null.
		/// </exception>
		public void PlaceTile(Tile tile)
		{
			if (tile == null)
				throw new ArgumentNullException("tile");
			
			if (tile.Definition == null)
				throw new ArgumentException("Tile doesn't have a definition.");
			
			if (tile.Definition.Group == null)
				throw new ArgumentException("Tile definition doesn't have a group.");
			
			if (tile.Definition.Group.Layer == null)
				throw new ArgumentException("Tile group doesn't have a layer.");

			Validate();

			TileMapLayer mapLayer = GetMapLayer(tile.Definition.Group.Layer);
			
			bool placed = mapLayer.PlaceTile(tile);
			
			// Edging is applied only when the layer reports that the tile was actually placed and
			// the tile is pivoted on a center cell. Edge tiles placed by PlaceEdgingTile use the
			// layer directly and never recurse here.
			if (placed && tile.Placement.Pivot == AllowedGridPlacement.Center)
				ApplyEdgingAroundTile(tile);
		}
		
		/// <summary>
		/// Gets all tiles in the entire tile map.
		/// </summary>
		/// <returns>
		/// The tiles.
		/// </returns>
		public IEnumerable<Tile> GetAllTiles()
		{
			foreach (TileMapLayer layer in Layers)
			{
				foreach (Tile tile in layer.Tiles)
				{
					yield return tile;
				}
			}
		}
		
		/// <summary>
		/// Gets all tiles at the specified grid position.
		/// </summary>
		/// <returns>
		/// The matching tiles.
		/// </returns>
		/// <param name='gridPosition'>
		/// The grid position.
		/// </param>
		public IEnumerable<Tile> GetTiles(Point2 gridPosition)
		{
			foreach (TileMapLayer layer in _layers)
			{
				Tile tile = layer.GetTile(gridPosition);
				
				if (tile != null)
					yield return tile;
			}
		}
		
		/// <summary>
		/// Returns a collection containing the four tiles next to this tile: up, right, down, and left.
		/// </summary>
		public AdjacentTileCollection GetAdjacentTiles(Tile aroundTile)
		{
			// If the tile is an edge tile, then use the tile definition to find out what type of tiles to search for
			EdgeTileDefinition edgeDefinition = aroundTile.Definition as EdgeTileDefinition;
			
			TileSetLayer searchLayer;
			
			if (edgeDefinition != null)
			{
				// Edge tiles search neighbors on the layer they edge around, not on the layer they
				// are placed on.
				searchLayer = edgeDefinition.UseAroundTilesOnLayer;
				
				if (searchLayer == null)
					throw new ArgumentException("The edge tile doesn't have a layer to look for tiles on.");
			}
			else
			{
				// Otherwise, assume the tile is looking for a tile of the same type
				if (aroundTile.Definition == null)
					throw new ArgumentException("The tile doesn't have a definition.");
				
				if (aroundTile.Definition.Group == null)
					throw new ArgumentException("The tile definition doesn't have a group.");
				
				searchLayer = aroundTile.Definition.Group.Layer;
				
				if (searchLayer == null)
					throw new ArgumentException("The tile group doesn't have a layer.");
			}
			
			return GetMapLayer(searchLayer).GetAdjacentTiles(aroundTile);
		}
		
		/// <summary>
		/// Clears the tile at the specified grid position.
		/// </summary>
		/// <param name='gridPosition'>
		/// Grid position.
		/// </param>
		public void ClearTile(Point2 gridPosition)
		{
			// Tiles whose grid position has both coordinates even are center tiles. Only their
			// removal re-evaluates the surrounding edges, because removing an edge tile at an odd
			// coordinate must not re-trigger edging.
			bool isCenter = (gridPosition.X & 1) == 0 && (gridPosition.Y & 1) == 0;
			
			// A copy, since re-edging can make the edge layer through GetMapLayer.
			foreach (TileMapLayer layer in _layers.ToList())
			{
				Tile removedTile = layer.ClearTile(gridPosition);
				
				if (removedTile != null)
				{
					if (isCenter)
						ApplyEdgingAroundTile(removedTile);
				}
			}
		}
		
		/// <summary>
		/// Clears the tile at the specified grid position and if on the specified layer.
		/// </summary>
		/// <param name='gridPosition'>
		/// Grid position.
		/// </param>
		public void ClearTileOnLayer(Point2 gridPosition, TileSetLayer tileSetLayer)
		{
			Tile removedTile = GetMapLayer(tileSetLayer).ClearTile(gridPosition);
			
			if (removedTile != null)
			{
				// Applies the same center test as ClearTile. The check runs after removal, so the
				// cleared tile is passed to ApplyEdgingAroundTile and its bounds and edging are
				// still available.
				bool isCenter = (gridPosition.X & 1) == 0 && (gridPosition.Y & 1) == 0;
				
				if (isCenter)
					ApplyEdgingAroundTile(removedTile);
			}
		}
		
		/// <summary>
		/// Enables the tile.
		/// </summary>
		/// <param name='gridPosition'>
		/// The grid position of the enabled tile.
		/// </param>
		public void EnableTile(Point2 gridPosition)
		{
			foreach (TileMapLayer layer in Layers)
			{
				layer.EnableTile(gridPosition);
			}
		}
		
		/// <summary>
		/// Enables the tile at the grid position.
		/// </summary>
		/// <param name='gridPosition'>
		/// The grid position of the enabled tile.
		/// </param>
		public void EnableTileOnLayer(Point2 gridPosition, TileSetLayer tileSetLayer)
		{
			GetMapLayer(tileSetLayer).EnableTile(gridPosition);
		}
		
		/// <summary>
		/// Disables the tile at the grid position.
		/// </summary>
		/// <param name='gridPosition'>
		/// The grid position of the disabled tile.
		/// </param>
		public Tile DisableTileOnLayer(Point2 gridPosition, TileSetLayer tileSetLayer)
		{
			return GetMapLayer(tileSetLayer).DisableTile(gridPosition);
		}
		
		/// <summary>
		/// Clears all of the tiles in the tile map.
		/// </summary>
		public void Clear()
		{
			foreach (TileMapLayer layer in Layers)
				layer.Clear();
		}
		
		/// <summary>
		/// Gets the layer that contains the tile.
		/// </summary>
		/// <returns>
		/// The matching tile map layer, or null if the tile isn't found.
		/// </returns>
		/// <param name='tile'>
		/// The tile.
		/// </param>
		public TileMapLayer GetLayer(Tile tile)
		{
			return Layers.FirstOrDefault((layer) => layer.Contains(tile));
		}
		
		internal void ApplyEdgingAroundTile(Tile tile)
		{
			// Find grid bounds
			int minX, maxX, minY, maxY;
			tile.GetGridMinMax(out minX, out maxX, out minY, out maxY);
			
			TileMapLayer mapLayer = GetMapLayer(tile.Definition.Group.Layer);
			
			// Scans from two cells before the tile's grid minimum up to, but not including, one
			// past its maximum, so the edge cells on every side of the tile are reached. Example:
			// a tile spanning 4..6 on X visits x = 2..6.
			for (int y = minY - 2; y < maxY + 1; y++)
			{
				for (int x = minX - 2; x < maxX + 1; x++)
				{
					// Keeps only cells where exactly one coordinate is odd, which are the edge
					// cells between centers. Cells with both coordinates even are centers and
					// cells with both odd are corners, and both are skipped.
					if (!(((x & 1) != 0 || (y & 1) != 0) && ((x & 1) == 0 || (y & 1) == 0)))
						continue;
					
					var gridPosition = new Point2(x, y);
					
					// Inside, apply edging from tile or use edging from neighbors
					if (x > minX - 2 && x < maxX && y > minY - 2 && y < maxY)
					{
						TileEdging edging;
						
						if (tile.InstantiatedTile != null)
						{
							// If the tile has an instance in the scene, use the tile's edging
							edging = tile.Edging;
						}
						else
						{
							// Otherwise, analyze the neighbor's edging
							Point2 neighborGridPosition;
							
							// An odd X means the edge lies between two horizontal neighbors, so
							// the neighbor is the center on the side away from the tile's own grid
							// position. Otherwise the edge lies between vertical neighbors.
							if ((x & 1) != 0)
							{
								if (x < tile.Placement.GridPosition.X)
									neighborGridPosition = new Point2(x - 1, y);
								else
									neighborGridPosition = new Point2(x + 1, y);
							}
							else
							{
								if (y < tile.Placement.GridPosition.Y)
									neighborGridPosition = new Point2(x, y - 1);
								else
									neighborGridPosition = new Point2(x, y + 1);
							}
							
							Tile neighborTile = mapLayer.GetTile(neighborGridPosition);
							
							// When there is no neighbor, the removed or uninstantiated tile's own
							// edging is used, so the edge tiles it defined are still checked and
							// cleared.
							edging = neighborTile != null ? neighborTile.Edging : tile.Edging;
						}
						
						ApplyEdging(gridPosition, edging);
					}
					// Outside, update edging since it's not know
					else
					{
						UpdateEdging(gridPosition);
					}
				}
			}
		}
		
		private void GetTilesNextToEdge(Point2 gridPosition, TileMapLayer basedOnLayer, out Tile sideA, out Tile sideB)
		{
			// An even X means the edge is vertical between two centers, so the tiles above and
			// below are compared. An odd X compares the tiles to the left and right.
			if ((gridPosition.X & 1) == 0)
			{
				sideA = basedOnLayer.GetTile(new Point2(gridPosition.X, gridPosition.Y - 1));
				sideB = basedOnLayer.GetTile(new Point2(gridPosition.X, gridPosition.Y + 1));
			}
			else
			{
				sideA = basedOnLayer.GetTile(new Point2(gridPosition.X - 1, gridPosition.Y));
				sideB = basedOnLayer.GetTile(new Point2(gridPosition.X + 1, gridPosition.Y));
			}
		}
		
		private void ApplyEdging(Point2 gridPosition, TileEdging edging)
		{
			Tile sideA;
			Tile sideB;
			TileMapLayer layer;
			
			foreach (EdgeTileDefinition edgeTileDefinition in edging)
			{
				layer = GetMapLayer(edgeTileDefinition.UseAroundTilesOnLayer);
				
				GetTilesNextToEdge(gridPosition, layer, out sideA, out sideB);
				
				// An edge tile exists only where exactly one side is occupied. Empty on both sides
				// or filled on both sides means the edge is interior or absent, so the edge tile
				// is cleared.
				if (sideA == null && sideB == null)
				{
					ClearEdgingTile(gridPosition, edging, edgeTileDefinition);
				}
				else if (sideA == null || sideB == null)
				{
					Tile side = sideA ?? sideB;
					
					BasicTileDefinition basicTileDefinition = side.Definition as BasicTileDefinition;
					
					// The single occupied side can veto the edge tile only when it is a
					// BasicTileDefinition with AllowEdge off. Any other definition type always
					// accepts the edge tile.
					if (basicTileDefinition == null || basicTileDefinition.AllowEdge)
						PlaceEdgingTile(gridPosition, edging, edgeTileDefinition);
				}
				else
				{
					ClearEdgingTile(gridPosition, edging, edgeTileDefinition);
				}
			}
			
			// After placing or clearing, the visibility of every edge tile at the cell is
			// re-evaluated, including edge tiles not part of this edging.
			UpdateEdging(gridPosition);
		}
		
		private void ClearEdging(Point2 gridPosition, TileEdging edging)
		{
			foreach (Tile tile in GetTiles(gridPosition))
			{
				EdgeTileDefinition edgeTileDefinition = tile.Definition as EdgeTileDefinition;
				
				if (edgeTileDefinition == null)
					continue;
				
				ClearEdgingTile(gridPosition, edging, edgeTileDefinition);
			}
		}
		
		private void ClearEdgingTile(Point2 gridPosition, TileEdging edging, EdgeTileDefinition edgeTileDefinition)
		{
			// Only edge tiles that belong to the given edging are removed. Edge tiles from other
			// edgings at the same cell are left in place.
			if (edging.Contains(edgeTileDefinition))
				ClearTileOnLayer(gridPosition, edgeTileDefinition.Group.Layer);
		}
		
		private void PlaceEdgingTile(Point2 gridPosition, TileEdging edging, TileDefinition edgeTileDefinition)
		{
			TileMapLayer mapLayer = GetMapLayer(edgeTileDefinition.Group.Layer);
			mapLayer.PlaceTile(new Tile(edgeTileDefinition, new GridPlacement((Point3)gridPosition, 0, false), edging));
		}
		
		private void UpdateEdging(Point2 gridPosition)
		{
			// Toggle visibility of edging tiles based on open edges
			foreach (Tile tile in GetTiles(gridPosition))
			{
				EdgeTileDefinition edgeTileDefinition = tile.Definition as EdgeTileDefinition;
				
				if (edgeTileDefinition == null)
					continue;
				
				TileMapLayer basedOnLayer = GetMapLayer(edgeTileDefinition.UseAroundTilesOnLayer);
				TileMapLayer placementLayer = GetMapLayer(edgeTileDefinition.Group.Layer);
				
				Tile sideA;
				Tile sideB;
				GetTilesNextToEdge(gridPosition, basedOnLayer, out sideA, out sideB);
				
				// This rebuilds the edge tile when exactly one side is open, and removes it
				// otherwise. The rebuild reuses the existing placement and edging.
				if ((sideA == null) != (sideB == null))
				{
					placementLayer.PlaceTile(new Tile(edgeTileDefinition, tile.Placement, tile.Edging));
				}
				else
				{
					placementLayer.ClearTile((Point2)tile.Placement.GridPosition);
				}
			}
		}
		
		/// <summary>
		/// Gets tile edging based on the specified edge tiles.
		/// </summary>
		/// <returns>
		/// The edging.
		/// </returns>
		/// <param name='edges'>
		/// The specified edge tiles.
		/// </param>
		public TileEdging GetEdging(params EdgeTileDefinition[] edges)
		{
			return GetEdging(edges.Select((EdgeTileDefinition edge) => TileSet.IndexOf(edge)).ToList());
		}
		
		/// <summary>
		/// Gets tile edging based on the specified edge tiles.
		/// </summary>
		/// <returns>
		/// The edging.
		/// </returns>
		/// <param name='selectedEdgeIndices'>
		/// The indices of the specified edge tiles.
		/// </param>
		public TileEdging GetEdging(List<int> selectedEdgeIndices)
		{
			// Ensure no duplicates or invalid tile indices
			var checker = new HashSet<int>();
			foreach (int edgeIndex in selectedEdgeIndices)
			{
				// Indices must be in 0..EdgeTileCount-1 and must be unique. This ensures that
				// equality by count plus containment below behaves as set equality.
				if (edgeIndex < 0 || edgeIndex >= TileSet.EdgeTileCount)
					throw new IndexOutOfRangeException("A selected edge tile index is out of range.");
				
				if (!checker.Add(edgeIndex))
					throw new ArgumentException("There are duplicate selected edge tiles.");
			}
			
			// Initialize array if null
			if (_edgings == null)
				_edgings = new List<TileEdging>();
			
			// Search for edging that matches the same selected edging
			foreach (TileEdging edging in _edgings)
			{
				// A matching count plus containment of every index is enough to mean the same set,
				// because duplicates were rejected above. This lets one TileEdging component be
				// shared by every tile using the same edge set.
				if (selectedEdgeIndices.Count == edging.EdgeCount)
				{
					bool equals = true;
					
					foreach (int edgeIndex in selectedEdgeIndices)
					{
						if (!edging.Contains(TileSet.GetEdgeTile(edgeIndex)))
						{
							equals = false;
							break;
						}
					}
					
					if (equals)
						return edging;
				}
			}
			
			// Otherwise, initialize new edging
			var newEdging = gameObject.AddComponent<TileEdging>();
			newEdging.Initialize(GetEdges(selectedEdgeIndices));
			newEdging.hideFlags = HideFlags.HideInInspector;
			_edgings.Add(newEdging);
			return newEdging;
		}
		
		private IEnumerable<EdgeTileDefinition> GetEdges(List<int> selectedEdgeIndices)
		{
			foreach (int selectedEdgeIndex in selectedEdgeIndices)
				yield return TileSet.GetEdgeTile(selectedEdgeIndex);
		}
		
		private TileMapLayer GetMapLayer(TileSetLayer tileSetLayer)
		{
			if (LayersByTileSetLayer == null)
				InitializeLayersByTileSetLayer();
			
			TileMapLayer mapLayer;
			// A missing layer is created lazily and registered in both the list and the
			// dictionary. It also gets the same event handlers and callbacks that OnEnable and the
			// setters give existing layers.
			if (LayersByTileSetLayer.TryGetValue(tileSetLayer, out mapLayer))
				return mapLayer;
			
			// Create a new tile map layer if one doesn't exist
			mapLayer = gameObject.AddComponent<TileMapLayer>();
			mapLayer.Initialize(tileSetLayer);
			mapLayer.hideFlags = HideFlags.HideInInspector;
			mapLayer.ObjectChanging += Layer_ObjectChanging;
			mapLayer.TilePlaced += Layer_TilePlaced;
			mapLayer.TileCleared += Layer_TileCleared;
			mapLayer.Instantiate = Instantiate;
			mapLayer.Destroy = Destroy;
			_layers.Add(mapLayer);
			LayersByTileSetLayer.Add(tileSetLayer, mapLayer);
			return mapLayer;
		}
		
		/// <summary>
		/// Gets an enumerable for all tiles in this tile map.
		/// </summary>
		/// <value>
		/// The tiles.
		/// </value>
		public IEnumerable<Tile> Tiles
		{
			get
			{
				foreach (TileMapLayer layer in _layers)
				{
					foreach (Tile tile in layer)
						yield return tile;
				}
			}
		}
		
		/// <summary>
		/// Gets the total number of tiles in this tile map. Warning, this may take longer for bigger tile maps.
		/// </summary>
		/// <value>
		/// The tile count.
		/// </value>
		public int TileCount
		{
			get
			{
				int count = 0;
				
				foreach (TileMapLayer layer in _layers)
					count += layer.TileCount;
				
				return count;
			}
		}
		
		/// <summary>
		/// Gets the bounds of placed tiles on the grid, represented by an inclusive minimum and an exclusive maximum.
		/// </summary>
		/// <param name='gridMinX'>
		/// Inclusive minimum x-position.
		/// </param>
		/// <param name='gridMinY'>
		/// Inclusive minimum y-position.
		/// </param>
		/// <param name='gridMaxX'>
		/// Exclusive maximum x-position.
		/// </param>
		/// <param name='gridMaxY'>
		/// Exclusive maximum y-position.
		/// </param>
		public void GetBounds(out int gridMinX, out int gridMinY, out int gridMaxX, out int gridMaxY)
		{
			// An empty map reports all zeros. The seed values below would otherwise leave
			// MinValue/MaxValue bounds.
			if (TileCount == 0)
			{
				gridMinX = 0;
				gridMinY = 0;
				gridMaxX = 0;
				gridMaxY = 0;
				return;
			}
			
			gridMinX = int.MaxValue;
			gridMinY = int.MaxValue;
			gridMaxX = int.MinValue;
			gridMaxY = int.MinValue;
			
			foreach (Tile tile in Tiles)
			{
				Point3 gridPosition = tile.Placement.GridPosition;
				
				if (gridPosition.X < gridMinX)
					gridMinX = gridPosition.X;
				
				if (gridPosition.Y < gridMinY)
					gridMinY = gridPosition.Y;
				
				if (gridPosition.X > gridMaxX)
					gridMaxX = gridPosition.X;
				
				if (gridPosition.Y > gridMaxY)
					gridMaxY = gridPosition.Y;
			}
			
			// The maxima are made exclusive. Example: tiles at X 2 and 5 give min 2 and max 6.
			gridMaxX = gridMaxX + 1;
			gridMaxY = gridMaxY + 1;
		}
		
		private void Layer_ObjectChanging(object sender, ObjectChangingEventArgs e)
		{
			OnObjectChanging(e);
		}
		
		protected virtual void OnObjectChanging(ObjectChangingEventArgs e)
		{
			if (ObjectChanging != null)
				ObjectChanging(this, e);
		}
		
		private void Layer_TilePlaced(object sender, TileEventArgs e)
		{
			OnTilePlaced(e);
		}
		
		protected virtual void OnTilePlaced(TileEventArgs e)
		{
			if (TilePlaced != null)
				TilePlaced(this, e);
		}

		private void Layer_TileCleared(object sender, TileEventArgs e)
		{
			OnTileCleared(e);
		}
		
		protected virtual void OnTileCleared(TileEventArgs e)
		{
			if (TileCleared != null)
				TileCleared(this, e);
		}
	}
}
