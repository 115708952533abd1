/*
 * Each FixedUpdate, once the character exists and isn't on a loop item, it checks how far the
 * character has passed this object. When the character's x passes the object's x by the kill
 * distance plus additionalKillDist, the object is despawned to a pool. With x = 100, KILL_DIST 300
 * and no extra, that happens once the character's x exceeds 400. Scrap objects go to the
 * "Persistent" pool, and others to the pool jSpawnMangager names for this transform.
 */
using UnityEngine;

public class TempKill : MonoBehaviour
{
    public const float KILL_DIST = 300.0f;
    public const float KILL_DIST_VERT_X = 300.0f;
    public const float KILL_DIST_VERT_Y = 300.0f;
    public const float KILL_DIST_VERT_DIRECT = 150.0f;

    [SerializeField]
    bool useCustomKillDist = false;
    [SerializeField]
    float customKillDist = 0.0f;
    /// <summary>
    /// Static, so one change shifts the despawn point of every instance at once.
    /// </summary>
    public static float additionalKillDist = 0;

    [SerializeField]
    bool bScrap = false;

    jSpawnableItem spawnableItem;
    
    void Awake()
    {
        spawnableItem = GetComponent<jSpawnableItem>();    
    }

    void FixedUpdate()
    {
        // only do this when the character is around
        if (!jCharInterface.instance) return;

        if (jCharInterface.instance.movement.groundState == jBaseMovement.GroundState.LOOPITEM) return;

        Vector3 charPos = jCharInterface.instance._transform.position;
        Vector3 objPos = transform.position;

        if (charPos.x > objPos.x + ((useCustomKillDist) ? (customKillDist) : KILL_DIST) + additionalKillDist)
        {
            // hack to get around bug where the scrap gets destroyed
            if (bScrap)
            {
                PathologicalGames.PoolManager.Pools["Persistent"].Despawn(transform);
            }
            else
            {
                PathologicalGames.PoolManager.Pools[jSpawnMangager.m_instance.GetPoolName(transform)].Despawn(transform);
            }
        }
    }
}
