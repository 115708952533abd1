/*
 * Holds a callback set from outside and calls it with true on the first trigger entry, then clears
 * it so later entries do nothing.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class LateHeadSequenceTrigger : MonoBehaviour
{
    private Action<bool> startHeadSequenceFunc;

    public void SetStartHeadSequenceFunc(Action<bool> func)
    {
        startHeadSequenceFunc = func;
    }

    private void OnTriggerEnter()
    {
        if (startHeadSequenceFunc != null)
        {
            startHeadSequenceFunc(true);
            startHeadSequenceFunc = null;
        }
    }
}
