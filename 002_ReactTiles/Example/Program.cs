using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using React;
using React.Tiles;
using UnityEngine;

// Builds a small tile set in code, places, edges and clears grass tiles on a TileMap, prints the map, then measures
// and draws the placed tiles with HierarchyBounds and ObjectRenderer.
static class Program
{
	static void Main()
	{
		// The tile set as the editor would save it: grass on a ground layer, fences on an edge layer
		var set = Asset<TileSet>("Set");
		var ground = Asset<TileSetLayer>("Ground", ("_tileSet", set));
		var edges = Asset<TileSetLayer>("Edges", ("_tileSet", set));
		var grassGroup = Asset<TileGroup>("GrassGroup", ("_layer", ground));
		var fenceGroup = Asset<TileGroup>("FenceGroup", ("_layer", edges));
		var grass = Asset<BasicTileDefinition>("Grass", ("_group", grassGroup), ("_defaultTilePrefab", Prefab("Grass", new Vector3(1, 0.1f, 1))));
		var fence = Asset<EdgeTileDefinition>("Fence", ("_group", fenceGroup), ("_defaultTilePrefab", Prefab("Fence", new Vector3(1, 1, 0.1f))), ("_useAroundTilesOnLayer", ground));
		Serialize(grassGroup, "_tiles", new List<TileDefinition> { grass });
		Serialize(fenceGroup, "_tiles", new List<TileDefinition> { fence });
		Serialize(ground, "_groups", new List<TileGroup> { grassGroup });
		Serialize(edges, "_groups", new List<TileGroup> { fenceGroup });
		Serialize(set, "_layers", new List<TileSetLayer> { ground, edges });

		// The map finds the tile set when the editor adds it
		var map = new GameObject("Map").AddComponent<TileMap>();
		map.gameObject.SendMessage("Reset");

		TileEdging edging = map.GetEdging(fence);
		foreach (var (x, y) in new[] { (0, 0), (2, 0), (4, 0), (2, 2) })
			map.PlaceTile(new Tile(grass, new GridPlacement(new Point3(x, y, 0), 0, false), edging));
		map.ClearTile(new Point2(4, 0));
		HostLoop.Step(); // cleared tiles are destroyed at the end of the frame

		Print(map);

		Bounds bounds = HierarchyBounds.FindHierarchyBounds(map.gameObject);
		Console.WriteLine("Bounds: center " + bounds.center + ", size " + bounds.size);

		ObjectRenderer.RenderObject(map.gameObject, Matrix4x4.identity);
		Console.WriteLine("Draws: " + Graphics.MeshDraws.Count);
	}

	// Centres are '#', edges '|' or '-', one character per grid position, top row first
	static void Print(TileMap map)
	{
		int minX, minY, maxX, maxY;
		map.GetBounds(out minX, out minY, out maxX, out maxY);
		Console.WriteLine("Tiles: " + map.TileCount);

		for (int y = maxY - 1; y >= minY; y--)
		{
			var line = "";
			for (int x = minX; x < maxX; x++)
			{
				Tile tile = map.GetTiles(new Point2(x, y)).FirstOrDefault();
				if (tile == null)
					line += ' ';
				else if (tile.Placement.Pivot == AllowedGridPlacement.Center)
					line += '#';
				else
					line += (x & 1) != 0 ? '|' : '-';
			}
			Console.WriteLine(line);
		}
	}

	static GameObject Prefab(string name, Vector3 size)
	{
		GameObject prefab = HostLoop.CreatePrefab(name);
		prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, size) };
		prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		return prefab;
	}

	static T Asset<T>(string name, params (string field, object value)[] fields) where T : ScriptableObject
	{
		var asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		foreach (var (field, value) in fields)
			Serialize(asset, field, value);
		return asset;
	}

	// Writes a private serialized field, as Unity's serializer does when it loads an asset
	static void Serialize(object target, string field, object value)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
			if (info != null)
			{
				info.SetValue(target, value);
				return;
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}
}
