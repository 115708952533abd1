/*
 * Cycles particle spawns through a named pool: each pass waits spawnInterval, spawns an emitter
 * and polls until it finishes, then spawns one that is despawned after a two-second delay, and
 * then spawns another that this loop does not despawn.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;
using System.Collections.Generic;

public class ParticleWaitTest : MonoBehaviour
{
    public string particlesPoolName;
    public ParticleSystem particleSystemPrefab;
    public float spawnInterval = 0.25f;
    
    IEnumerator Start()
    {
        // The pool must already be registered under particlesPoolName when Start runs.
        var particlesPool = PoolManager.Pools[particlesPoolName];
        var prefab = particleSystemPrefab;
        var prefabXform = particleSystemPrefab.transform.position;
        var prefabRot = particleSystemPrefab.transform.rotation;
        
        while (true)
        {
            yield return new WaitForSeconds(spawnInterval);
            
            // Test RST <= 4.0 where SpawnPool would auto despawn when the emitter disables.
            var emitter = particlesPool.Spawn(prefab, prefabXform, prefabRot);
            
            // Keep it spawned until its done.
            while (emitter.IsAlive(true)) {
                // IsAlive(true) also counts child systems, and polling every three seconds means
                // the loop may go on up to three seconds after the emitter ends.
                yield return new WaitForSeconds(3);
            }
            
            // Do it again with a delay.
            var inst = particlesPool.Spawn(prefab, prefabXform, prefabRot);
            particlesPool.Despawn(inst.transform, 2.0f);
            yield return new WaitForSeconds(2);
            particlesPool.Spawn(prefab, prefabXform, prefabRot);
        }
    }
}
