/*
 * Registers a callback in Awake so that PoolManager calls RunMe, which logs the pool's name, for
 * the pool named by poolName.
 */
using UnityEngine;
using PathologicalGames;

public class OnCreatedDelegateExample : MonoBehaviour
{
    public string poolName = "Shapes";

    void Awake()
    {
        PoolManager.Pools.AddOnCreatedDelegate(this.poolName, this.RunMe);
    }

    public void RunMe(SpawnPool pool)
    {
        Debug.Log("OnCreatedDelegateExample RunMe ran for pool " + pool.poolName);
    }
}
