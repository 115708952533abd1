/*
 * Forwards a trigger contact to TopDownControl as a hit on slot DragIndex.
 */
using UnityEngine;

public class jTopDown3DColTrigger : MonoBehaviour
{

    public jTopDown3D TopDownControl;
    public int DragIndex = -1;

    void OnTriggerEnter(Collider _other)
    {
        // Disabling the entering collider stops it from triggering again.
        _other.enabled = false;
        TopDownControl.HitTopDown(DragIndex);
    }

}
