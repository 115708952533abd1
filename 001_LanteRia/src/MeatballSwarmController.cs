/*
 * Spawns a single swarm of pooled orbiting meatballs once the player is within distToSpawn of this
 * object. spawned then stays true, so this never spawns again.
 */
using UnityEngine;
using PathologicalGames;
using LanteRia;

public class MeatballSwarmController : MonoBehaviour {
    [SerializeField] private MeatballController MeatballPrefab;
    [SerializeField] private int MinMeatballCount;
    [SerializeField] private int MaxMeatballCount;
    [SerializeField] private float MaxDistFromCenter;
    [SerializeField] private float MinDistFromCenter;
    [SerializeField] private bool OrbitClockwise;
    [SerializeField] private float MinOrbitSpeed;
    [SerializeField] private float MaxOrbitSpeed;
    [SerializeField] float distToSpawn = 300f;
    [SerializeField] float minScale = 0.8f;
    [SerializeField] float maxScale = 1.2f;

    bool spawned;
	
	void Update () {
        if(spawned)
            return;

        // Compares squared distances to avoid a square root, so a distance of 300 becomes a
        // threshold of 90000.
        if((transform.position - jCharInterface.instance._transform.position).sqrMagnitude <= distToSpawn * distToSpawn) {
            SpawnMeatballs();
            spawned = true;
        }
    }

    void SpawnMeatballs() {
        // The int overload of Random.Range excludes its upper bound, so the +1 lets
        // MaxMeatballCount be chosen.
        int spawnCount = Random.Range(MinMeatballCount, MaxMeatballCount + 1);
        for(int i = 0; i < spawnCount; i++) {
            Transform meatball = PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(MeatballPrefab.name, transform.position, Quaternion.identity);
            // Scale must be set before Setup, because Setup reads localScale.x to size the eye
            // radius.
            meatball.localScale = Vector3.one * Random.Range(minScale, maxScale);
            meatball.GetComponent<MeatballController>().Setup(transform.position, MinDistFromCenter, MaxDistFromCenter, MinOrbitSpeed, MaxOrbitSpeed, OrbitClockwise);
        }
    }
}
