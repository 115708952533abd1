/*
 * Spawns the particle prefab at this object's position and rotation every spawnInterval seconds,
 * forever, through the pool looked up by poolName on each pass.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;

public class ReallySimpleParticleSpawner : MonoBehaviour
{
    public string poolName;
    public ParticleSystem prefab;
    public float spawnInterval = 1.0f;

    void Start()
    {
        this.StartCoroutine(this.ParticleSpawner());
    }

    IEnumerator ParticleSpawner()
    {
        while (true)
        {
            PoolManager.Pools[poolName].Spawn(this.prefab, this.transform.position, this.transform.rotation);
            yield return new WaitForSeconds(this.spawnInterval);
        }
    }
}
