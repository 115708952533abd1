/*
 * On spawn, calls SpinStart on the jStoneController singleton, then despawns itself from the
 * current level's pool.
 */
using UnityEngine;
using PathologicalGames;
using LanteRia;

public class jSpinStart : MonoBehaviour {

	void OnSpawned ()
    {
        Singleton<jStoneController>.instance.SpinStart();

        PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(this.transform);
    }
}
