/*
 * Builds a small tile set and map in code and checks how the tile map places, edges, clears,
 * disables and rebuilds tiles. TileWorld fills the assets' private serialized fields by reflection
 * and sends Reset so the map picks up the set. It also hooks the map's Instantiate and Destroy to
 * callbacks that record each object before calling Unity, so tests can count what the map made and
 * removed. Place, At and All are thin helpers: tiles go in unrotated and unflipped at a grid point
 * and are looked up by definition. Neighbouring cells are two grid units apart, and the odd
 * coordinates between them hold edges and corners, which is where edge tiles sit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using React.Tiles;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // A tile set built in code as the editor would save it (a ground layer with grass, rock and a 3x2 big tile,
    // grass being the group's default; an edge layer with a fence group and a hedge group), and a map whose
    // tiles are made and destroyed through callbacks.
    internal sealed class TileWorld
    {
        public readonly TileSet Set;
        public readonly TileSetLayer Ground, Edges;
        public readonly BasicTileDefinition Grass, Rock, Big;
        public readonly EdgeTileDefinition Fence, Hedge;
        public readonly GameObject GrassPrefab;
        public readonly TileMap Map;
        /// <summary>
        /// Every object passed to the map's Instantiate callback, in call order; tests count
        /// rebuilds from it.
        /// </summary>
        public readonly List<Object> Instantiated = new List<Object>();
        /// <summary>
        /// Every object passed to the Destroy callback, recorded before Unity's Object.Destroy,
        /// which only removes it at the end of the frame.
        /// </summary>
        public readonly List<Object> Destroyed = new List<Object>();

        public TileWorld()
        {
            // A world grid size of (2,2) and revision 7; the map reports that revision once Reset
            // has found the set.
            Set = Asset<TileSet>("Set", ("_worldGridSize", new Vector2(2, 2)), ("_revision", 7));
            Ground = Asset<TileSetLayer>("Ground", ("_tileSet", Set));
            Edges = Asset<TileSetLayer>("Edges", ("_tileSet", Set));
            // Parents are set as each asset is made; the child lists are filled below, once every
            // asset exists.
            var ground = Asset<TileGroup>("GroundGroup", ("_layer", Ground));
            var fences = Asset<TileGroup>("Fences", ("_layer", Edges));
            var hedges = Asset<TileGroup>("Hedges", ("_layer", Edges));
            GrassPrefab = HostLoop.CreatePrefab("GrassTile");
            Grass = Asset<BasicTileDefinition>("Grass", ("_group", ground), ("_defaultTilePrefab", GrassPrefab));
            // Rock forbids edges, which vetoes any edge tiles around it.
            Rock = Asset<BasicTileDefinition>("Rock", ("_group", ground), ("_defaultTilePrefab", HostLoop.CreatePrefab("RockTile")), ("_allowEdge", false));
            // Big covers 3 by 2 cells when unrotated.
            Big = Asset<BasicTileDefinition>("Big", ("_group", ground), ("_defaultTilePrefab", HostLoop.CreatePrefab("BigTile")), ("_gridWidth", 3), ("_gridHeight", 2));
            // Both edge definitions name Ground as the layer whose tiles they surround.
            Fence = Asset<EdgeTileDefinition>("Fence", ("_group", fences), ("_defaultTilePrefab", HostLoop.CreatePrefab("FenceTile")), ("_useAroundTilesOnLayer", Ground));
            Hedge = Asset<EdgeTileDefinition>("Hedge", ("_group", hedges), ("_defaultTilePrefab", HostLoop.CreatePrefab("HedgeTile")), ("_useAroundTilesOnLayer", Ground));
            SetField(ground, "_tiles", new List<TileDefinition> { Grass, Rock, Big });
            // The group's default is what a broken-up big tile is refilled with.
            SetField(ground, "_defaultTile", Grass);
            SetField(fences, "_tiles", new List<TileDefinition> { Fence });
            SetField(hedges, "_tiles", new List<TileDefinition> { Hedge });
            SetField(Ground, "_groups", new List<TileGroup> { ground });
            SetField(Edges, "_groups", new List<TileGroup> { fences, hedges });
            // Ground comes before Edges, so flat tile indices run through Ground's three tiles
            // before reaching Fence and Hedge.
            SetField(Set, "_layers", new List<TileSetLayer> { Ground, Edges });

            var go = new GameObject("Map");
            Map = go.AddComponent<TileMap>();
            go.SendMessage("Reset"); // the editor's message when the component is added: the map finds the tile set
            // The lists record the argument, so Instantiated holds the prefab, not the clone Unity
            // returns.
            Map.Instantiate = o => { Instantiated.Add(o); return Object.Instantiate(o); };
            Map.Destroy = o => { Destroyed.Add(o); Object.Destroy(o); };
        }

        public Tile Place(TileDefinition definition, int x, int y, TileEdging edging = null)
        {
            // Without an edging, the map's EmptyEdging is used and no edge tiles are added.
            var tile = new Tile(definition, new GridPlacement(new Point3(x, y, 0), 0, false), edging ?? Map.EmptyEdging);
            Map.PlaceTile(tile);
            return tile;
        }

        public Tile At(TileDefinition definition, int x, int y)
        {
            // SingleOrDefault gives null where no tile of that definition sits at the point, and
            // throws if two do.
            return Map.GetTiles(new Point2(x, y)).SingleOrDefault(t => t.Definition == definition);
        }

        public IEnumerable<Tile> All(TileDefinition definition)
        {
            return Map.GetAllTiles().Where(t => t.Definition == definition);
        }

        public static T Asset<T>(string name, params (string field, object value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            foreach (var (field, value) in fields)
                SetField(asset, field, value);
            return asset;
        }

        // Unity's serializer writes the private serialized fields; so does this.
        static void SetField(object target, string field, object value)
        {
            // Walks up the base types because GetField with NonPublic does not return private
            // fields declared on a base class.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            // A misspelt field name fails at once instead of leaving an asset half built.
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }

    public class ReactTilesTests
    {
        // T1
        [Fact]
        public void PlaceTile_makes_the_layer_instantiates_through_the_callback_and_raises_events()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            var placed = new List<Tile>();
            var changing = new List<Object>();
            w.Map.TilePlaced += (s, e) => placed.Add(e.Tile);
            w.Map.ObjectChanging += (s, e) => changing.Add(e.ChangingObject);

            Tile tile = w.Place(w.Grass, 4, 4);

            TileMapLayer layer = w.Map.GetLayer(tile);
            Assert.Same(w.Ground, layer.TileSetLayer);
            Assert.Same(tile, w.Map.GetTiles(new Point2(4, 4)).Single());
            Assert.Equal(new[] { tile }, w.Map.GetAllTiles());
            Assert.Equal(new[] { tile }, placed);
            // Placing creates the Ground layer on the map and raises ObjectChanging once, naming
            // that layer.
            Assert.Equal(new Object[] { layer }, changing);
            // The callback was handed the prefab itself.
            Assert.Equal(new Object[] { w.GrassPrefab }, w.Instantiated);
            Assert.Same(w.Map.transform, tile.InstantiatedTile.transform.parent);
            // Grid point (4,4) with the set's grid size (2,2) lands at local (5,0,5) under the
            // map.
            Assert.Equal(new Vector3(5, 0, 5), tile.InstantiatedTile.transform.localPosition);

            // The same tile again changes nothing
            Assert.False(layer.PlaceTile(new Tile(w.Grass, new GridPlacement(new Point3(4, 4, 0), 0, false), w.Map.EmptyEdging)));
            Assert.Single(w.Instantiated);
        }

        // T2
        [Fact]
        public void ClearTile_and_Clear_destroy_through_the_callback_and_raise_TileCleared()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            Tile a = w.Place(w.Grass, 4, 4);
            Tile b = w.Place(w.Rock, 6, 4);
            GameObject aInstance = a.InstantiatedTile;
            var cleared = new List<Tile>();
            w.Map.TileCleared += (s, e) => cleared.Add(e.Tile);

            // ClearTile takes a grid point and removes the tile at it.
            w.Map.ClearTile(new Point2(4, 4));

            Assert.Equal(new[] { a }, cleared);
            Assert.Equal(new Object[] { aInstance }, w.Destroyed);
            Assert.Equal(new[] { b }, w.Map.GetAllTiles());
            // The destroy is deferred, so the instance compares null only after a frame is
            // stepped.
            HostLoop.Step();
            Assert.True(aInstance == null);

            w.Map.Clear();

            // Clear raises TileCleared for the remaining tile b, appended after a.
            Assert.Equal(new[] { a, b }, cleared);
            Assert.Equal(0, w.Map.TileCount);
        }

        // T3
        [Fact]
        public void Edging_places_edge_tiles_facing_the_open_side_around_a_tile_and_clears_them_with_it()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            // Fence is edge tile 0 in the set, so asking by definition or by index yields the same
            // edging object.
            TileEdging edging = w.Map.GetEdging(w.Fence);
            Assert.Same(edging, w.Map.GetEdging(new List<int> { 0 }));

            // The grass tile is open on all four sides, so a fence goes on each edge point one
            // unit away.
            w.Place(w.Grass, 4, 4, edging);

            Assert.Equal(4, w.All(w.Fence).Count());
            // RotateTimes counts quarter turns: 0 above at (4,5), 1 to the right at (5,4), 2 below
            // at (4,3), and 3 to the left at (3,4).
            Assert.Equal(0, w.At(w.Fence, 4, 5).Placement.RotateTimes);
            Assert.Equal(1, w.At(w.Fence, 5, 4).Placement.RotateTimes);
            Assert.Equal(2, w.At(w.Fence, 4, 3).Placement.RotateTimes);
            Assert.Equal(3, w.At(w.Fence, 3, 4).Placement.RotateTimes);

            w.Map.ClearTile(new Point2(4, 4));

            Assert.Empty(w.Map.GetAllTiles());
            // One grass instance plus four fence instances make five.
            Assert.Equal(5, w.Destroyed.Count);
        }

        [Fact]
        public void An_edge_tile_stays_only_where_one_side_is_open()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            TileEdging edging = w.Map.GetEdging(w.Fence);
            w.Place(w.Grass, 4, 4, edging);

            // The second grass shares edge point (5,4) with the first, so that edge has tiles on
            // both sides and loses its fence. Each tile keeps three fences.
            w.Place(w.Grass, 6, 4, edging);

            Assert.Null(w.At(w.Fence, 5, 4));
            Assert.Equal(6, w.All(w.Fence).Count());

            w.Map.ClearTile(new Point2(4, 4));

            // With (4,4) gone, the shared edge is open on the left, so the fence at (5,4) comes
            // back turned three times, and the first tile's other fences go.
            Assert.Equal(3, w.At(w.Fence, 5, 4).Placement.RotateTimes);
            Assert.Null(w.At(w.Fence, 3, 4));
            Assert.Equal(4, w.All(w.Fence).Count());
        }

        [Fact]
        public void A_tile_that_does_not_allow_edges_vetoes_its_edge_tiles()
        {
            HostLoop.Reset();
            var w = new TileWorld();

            // Rock's _allowEdge is false, so the Fence edging places nothing.
            w.Place(w.Rock, 4, 4, w.Map.GetEdging(w.Fence));

            Assert.Empty(w.All(w.Fence));

            // No edge tile was ever made, so clearing it re-edges onto an edge layer not made yet
            w.Map.ClearTile(new Point2(4, 4));

            Assert.Empty(w.Map.GetAllTiles());
        }

        [Fact]
        public void GetEdging_rejects_an_out_of_range_or_duplicate_edge_index()
        {
            HostLoop.Reset();
            var w = new TileWorld();

            // The set has only two edge tiles, indices 0 and 1.
            Assert.Throws<IndexOutOfRangeException>(() => w.Map.GetEdging(new List<int> { 2 }));
            // The same edge definition given twice is rejected.
            Assert.Throws<ArgumentException>(() => w.Map.GetEdging(w.Fence, w.Fence));
        }

        // T4
        [Fact]
        public void A_tile_is_disabled_and_enabled_at_its_position()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            Tile tile = w.Place(w.Grass, 4, 4);
            var position = new Point2(4, 4);

            // Returns the tile it disabled and deactivates its instance; a second call finds
            // nothing enabled there and returns null.
            Assert.Same(tile, w.Map.DisableTileOnLayer(position, w.Ground));
            Assert.False(tile.InstantiatedTile.activeSelf);
            Assert.Null(w.Map.DisableTileOnLayer(position, w.Ground));

            // EnableTile takes only the position, not the layer.
            w.Map.EnableTile(position);

            Assert.True(tile.InstantiatedTile.activeSelf);
        }

        // T5
        [Fact]
        public void The_tile_set_finds_tiles_edge_tiles_and_layers_across_its_groups()
        {
            HostLoop.Reset();
            var w = new TileWorld();

            // Three ground tiles plus Fence and Hedge make five; only the last two are edge tiles.
            Assert.Equal(5, w.Set.TileCount);
            Assert.Equal(2, w.Set.EdgeTileCount);
            Assert.Equal(new[] { w.Fence, w.Hedge }, w.Set.EdgeTiles);
            Assert.Same(w.Rock, w.Set.GetTile(1));
            Assert.Same(w.Fence, w.Set.GetEdgeTile(0));
            // IndexOf gives Hedge's place among the two edge tiles; a definition the set does not
            // hold gives -1.
            Assert.Equal(1, w.Set.IndexOf(w.Hedge));
            Assert.Equal(-1, w.Set.IndexOf(TileWorld.Asset<EdgeTileDefinition>("Stray")));
            // Each definition maps to the layer that owns its group.
            Assert.Same(w.Ground, w.Set.GetLayer(w.Rock));
            Assert.Same(w.Edges, w.Set.GetLayer(w.Hedge));
        }

        [Fact]
        public void A_flat_index_at_a_group_boundary_gives_the_next_groups_first_tile()
        {
            HostLoop.Reset();
            var w = new TileWorld();

            // The ground group holds flat indices 0 to 2, so 2 is Big. Index 3, one past the
            // group's end, is the next group's first tile: Fence, in the Edges layer.
            Assert.Same(w.Big, w.Set.GetTile(2));
            Assert.Same(w.Fence, w.Set.GetTile(3));
            // Edge indices also run across groups: Fences gives 0 and Hedges gives 1, while 2 is
            // past both.
            Assert.Same(w.Hedge, w.Set.GetEdgeTile(1));
            Assert.Throws<IndexOutOfRangeException>(() => w.Set.GetEdgeTile(2));
        }

        // T6
        [Fact]
        public void Tile_geometry_follows_size_rotation_and_flip()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            // Rotated once and flipped, about grid point (4,4).
            var placement = new GridPlacement(new Point3(4, 4, 0), 1, true);
            var tile = new Tile(w.Big, placement, w.Map.EmptyEdging);

            // Even on both axes is a cell centre, odd on one axis is an edge, and odd on both is a
            // corner.
            Assert.Equal(AllowedGridPlacement.Center, placement.Pivot);
            Assert.Equal(AllowedGridPlacement.Edge, new GridPlacement(new Point3(4, 5, 0), 0, false).Pivot);
            Assert.Equal(AllowedGridPlacement.Corner, new GridPlacement(new Point3(3, 5, 0), 0, false).Pivot);
            // Placements compare by value, and the flip flag alone makes two differ.
            Assert.True(placement == new GridPlacement(new Point3(4, 4, 0), 1, true));
            Assert.True(placement != new GridPlacement(new Point3(4, 4, 0), 1, false));
            Assert.Equal("{(4, 4, 0) Rotated 1 Flipped}", placement.ToString());

            // 3x2 turned once covers 2 columns and 3 rows
            int minX, maxX, minY, maxY;
            tile.GetGridMinMax(out minX, out maxX, out minY, out maxY);
            // Each cell spans 2 grid units, so the 2 columns give x from 4 to 8 and the 3 rows
            // give y from 2 to 8.
            Assert.Equal((4, 8, 2, 8), (minX, maxX, minY, maxY));
            // GridArea yields one entry for each of the 3 by 2 covered cells.
            Assert.Equal(6, tile.GridArea.Count());
            Assert.Equal(new Vector3(6, 0, 5), tile.GetLocalPosition(new Vector2(2, 2)));
            // The flip shows as a negative x scale.
            Assert.Equal(new Vector3(-1, 1, 1), tile.GetLocalScale());
            // One quarter turn carries local +x onto +z; the check uses a tolerance because the
            // matrix holds floats.
            Vector3 right = tile.GetLocalRotationScaleMatrix().MultiplyVector(Vector3.right);
            Assert.True((right - new Vector3(0, 0, 1)).magnitude < 1e-4f, right.ToString());
        }

        // T7
        [Fact]
        public void Reset_takes_the_tile_set_and_clears_the_map_and_ValidateLayers_rebuilds_a_lost_tile()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            // The Reset sent by TileWorld picked up the set and its revision 7.
            Assert.Same(w.Set, w.Map.TileSet);
            Assert.Equal(7, w.Map.TileSetRevision);
            Tile tile = w.Place(w.Grass, 4, 4);
            GameObject lost = tile.InstantiatedTile;
            // Destroyed outside the Destroy callback, so w.Destroyed never lists it.
            Object.DestroyImmediate(lost);

            // ValidateLayers finds the instance gone and makes a new one through the Instantiate
            // callback, the second entry there.
            w.Map.ValidateLayers();

            GameObject rebuilt = tile.InstantiatedTile;
            Assert.True(rebuilt != null);
            Assert.Equal(2, w.Instantiated.Count);

            // A second Reset clears every tile, destroying the rebuilt instance through the
            // callback.
            w.Map.gameObject.SendMessage("Reset");

            Assert.Empty(w.Map.GetAllTiles());
            Assert.Equal(new Object[] { rebuilt }, w.Destroyed);
        }

        [Fact]
        public void A_re_enabled_map_hears_its_layers_once_and_finds_a_tiles_neighbours()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            Tile tile = w.Place(w.Grass, 4, 4);
            Tile right = w.Place(w.Grass, 6, 4);
            Tile up = w.Place(w.Grass, 4, 6);
            var placed = new List<Tile>();
            // Subscribed after the first three placements, so only later ones are seen.
            w.Map.TilePlaced += (s, e) => placed.Add(e.Tile);

            // While the map is disabled it raises no TilePlaced, so (10,10) goes unreported. After
            // re-enabling, (12,10) is reported once, not twice.
            w.Map.enabled = false;
            w.Place(w.Grass, 10, 10);
            w.Map.enabled = true;
            Tile last = w.Place(w.Grass, 12, 10);

            Assert.Equal(new[] { last }, placed);
            // Neighbours are one cell, two grid units, away: (6,4) to the right and (4,6) above,
            // with nothing placed left or below.
            AdjacentTileCollection adjacent = w.Map.GetAdjacentTiles(tile);
            Assert.Same(right, adjacent.Right);
            Assert.Same(up, adjacent.Up);
            Assert.Null(adjacent.Left);
            Assert.Null(adjacent.Down);
        }

        [Fact]
        public void Clearing_one_cell_of_a_big_tile_breaks_it_into_the_groups_default_tiles()
        {
            HostLoop.Reset();
            var w = new TileWorld();
            // Unrotated at (4,4), Big covers cells at x 2, 4 and 6 by y 4 and 6.
            Tile big = w.Place(w.Big, 4, 4);
            GameObject bigInstance = big.InstantiatedTile;

            // Clearing (6,6), one of those cells, removes the whole big tile and fills the other
            // five cells with Grass, the group's default.
            w.Map.ClearTile(new Point2(6, 6));

            var left = w.Map.GetAllTiles().ToList();
            Assert.All(left, t => Assert.Same(w.Grass, t.Definition));
            Assert.Equal(new[] { (2, 4), (4, 4), (6, 4), (2, 6), (4, 6) },
                left.Select(t => (t.Placement.GridPosition.X, t.Placement.GridPosition.Y)).OrderBy(p => p.Y).ThenBy(p => p.X));
            Assert.Contains(bigInstance, w.Destroyed);
            Assert.Empty(w.Map.GetTiles(new Point2(6, 6)));
        }
    }
}
