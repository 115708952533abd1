/*
 * Logs the component type, the GameObject name and the pool name whenever the pool messages this
 * object on spawn or despawn.
 */
using UnityEngine;
using PathologicalGames;

public class OnSpawnedExample : MonoBehaviour
{
    /// <summary>
    /// Both handlers receive the SpawnPool that owns this instance.
    /// </summary>
    void OnSpawned(SpawnPool pool)
    {
        string msg = string.Format(
            "{0} | OnSpawned running for '{1}' in pool '{2}'.", 
            this.GetType(), 
            this.name, 
            pool.poolName
            );
        Debug.Log(msg);
    }

    void OnDespawned(SpawnPool pool)
    {
        string msg = string.Format( 
            "{0} | OnDespawned unning for '{1}' in pool '{2}'.", 
            this.GetType(), 
            this.name, 
            pool.poolName
            );
        Debug.Log(msg);
    }
}
