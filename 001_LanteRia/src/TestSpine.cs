/*
 * When taken from a pool, attaches under the camera manager at a set local position, then slides
 * along local x each frame and despawns once past the exit x.
 */
using UnityEngine;
using PathologicalGames;

public class TestSpine : MonoBehaviour {

    [SerializeField]
    Vector3 offScreenStartPos;

    [SerializeField]
    float offScreenPosExitX;

    bool flying;
    [SerializeField]
    float flySpeed = -100f;

    void OnSpawned()
    {
        // With no camera manager the object is never parented and flying stays false, so Update
        // does nothing.
        if (CameraManager.instance == null)
            return;

        transform.SetParent(CameraManager.instance.transform);
        transform.localPosition = offScreenStartPos;
        flying = true;
    }

	void Update () {
        if (!flying)
            return;

        transform.localPosition += Vector3.right * flySpeed * Time.deltaTime;

        if (transform.localPosition.x > offScreenPosExitX)
        {
            PoolManager.Pools[jSpawnMangager.m_instance.GetPoolName(transform)].Despawn(transform);
        }
	}
}
