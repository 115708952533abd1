/*
 * Records where its child scrap pieces sit and removes those children outside the level editor.
 * Each time the pool spawns the group, it re-creates the pieces from a persistent pool and then
 * despawns itself. Awake builds a map from prefab reference to local offsets by matching child
 * names against ScrapPerfabRefs, and OnSpawned reads that map. With RandomizeMe set, it may
 * instead spawn another group picked from RandomGroups and despawn itself.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using PathologicalGames;
using UnityEngine;

[ExecuteInEditMode]
public class jScrapGroup : MonoBehaviour
{
	public Transform[] ScrapPerfabRefs;

	private Dictionary<Transform, List<Vector3>> ScrapSpawnDict;

	[Header("Scrap Group Randomizer")]
	public bool RandomizeMe;

	public Transform[] RandomGroups;

	public int myRandomIndex;

	private void Awake()
	{
		ScrapSpawnDict = new Dictionary<Transform, List<Vector3>>();
		foreach (Transform item in transform)
		{
			// SingleOrDefault gives null when no prefab name matches and throws when more than one
			// does. Children that share a prefab name add their offsets to one list.
			Transform transform2 = ScrapPerfabRefs.SingleOrDefault((Transform recItem) => recItem.name == item.name);
			List<Vector3> value;
			if (!ScrapSpawnDict.TryGetValue(transform2, out value))
			{
				value = new List<Vector3>();
			}
			value.Add(item.localPosition);
			ScrapSpawnDict[transform2] = value;
		}
	}

	private void Start()
	{
		// Awake has already copied the offsets into ScrapSpawnDict, so the placeholder children
		// can be destroyed here.
		if (LoadingManager.CurrentGameState != GameState.LevelEditor)
		{
			foreach (Transform item in transform)
			{
				Object.Destroy(item.gameObject);
			}
		}
	}

	private void OnSpawned()
	{
		if (RandomizeMe)
		{
			// The int overload of Random.Range excludes its upper bound, so with 3 groups max is
			// 0, 1 or 2. Rolling this group's own index falls through to spawning its own scrap.
			int max = Random.Range(0, RandomGroups.Length);
			if (max != myRandomIndex)
			{
				PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(RandomGroups[max], base.transform.position, Quaternion.identity);
				PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(base.transform);
				return;
			}
		}
		foreach (KeyValuePair<Transform, List<Vector3>> scrapSpawn in ScrapSpawnDict)
		{
			foreach (Vector3 item in scrapSpawn.Value)
			{
				// Each piece is spawned into the "Persistent" pool at the group's position plus
				// its stored offset, not into the level pool that the group returns to below.
				PoolManager.Pools["Persistent"].Spawn(scrapSpawn.Key, base.transform.position + item, Quaternion.identity);
			}
		}
		PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(base.transform);
	}
}
