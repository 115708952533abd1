using UnityEngine;

/// <summary>
/// A loop's inner colliders, turned off once the player leaves the loop (TriggerIt(true)) so they
/// cannot catch the player again.
/// </summary>
public class jDeactivateCollider : MonoBehaviour
{
    public Collider[] Colliders;

    [HideInInspector]
    public bool alreadyTriggered = false;

    // A pooled dragon segment comes back with its loop colliders on.
    void OnSpawned()
    {
        TriggerIt(false);
    }

    public void TriggerIt(bool _bTrigger)
    {
        alreadyTriggered = _bTrigger;
        foreach (Collider coll in Colliders)
        {
            coll.enabled = !_bTrigger;
        }
    }
}
