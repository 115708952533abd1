/*
 * On spawn, calls TriggerRemoveBoss on the player interface instance.
 */
using UnityEngine;

public class mRemoveBoss : MonoBehaviour {

    void OnSpawned()
    {
        jCharInterface.instance.TriggerRemoveBoss();
    }
}
