/*
 * On spawn, calls SpinStop on the jStoneController singleton, then despawns itself from the
 * current level's pool.
 */
using UnityEngine;
using PathologicalGames;
using LanteRia;

public class jSpinStop : MonoBehaviour {

	void OnSpawned ()
    {
        Singleton<jStoneController>.instance.SpinStop();

        PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(this.transform);
    }
}
