/*
 * Repeatedly instantiates a SpawnPool prefab and removes pools two seconds later, alternating
 * between destroying one pool by its name and destroying all pools.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;
using System.Collections.Generic;

public class DeleteAndCreateInSameFrame : MonoBehaviour
{
    public SpawnPool poolPrefab;

    void Start()
    {
        StartCoroutine(DoIt());
    }

    IEnumerator DoIt()
    {
        // Each pass takes four seconds, two for each pool instance.
        while (true)
        {
            var pool = Instantiate(poolPrefab);
            yield return new WaitForSeconds(2);
            PoolManager.Pools.Destroy(pool.poolName);
            
            pool = Instantiate(poolPrefab);
            yield return new WaitForSeconds(2);
            PoolManager.Pools.DestroyAll();
        }
    }
}
