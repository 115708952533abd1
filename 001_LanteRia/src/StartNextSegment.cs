using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class StartNextSegment : MonoBehaviour
{


    public void OnSpawned()
    {

        // Defers NextSegment to the end of the frame instead of calling it inside OnSpawned.
        StartCoroutine(DelaySpawn());
    }
    IEnumerator DelaySpawn()
    {
        // yield on a new YieldInstruction that waits for the end of the frame.
        yield return new WaitForEndOfFrame();

        jSpawnMangager.m_instance.NextSegment();
       
    }

}
