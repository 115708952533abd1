/*
 * Tells the player's movement it is in the poof whenever a Player-tagged collider enters or stays
 * in this trigger, and tells it the player left on exit.
 */
using UnityEngine;

public class HidePoof : MonoBehaviour {
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            jCharInterface.instance.movement.EnterPoof();
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            jCharInterface.instance.movement.EnterPoof();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            jCharInterface.instance.movement.ExitPoof();
        }
    }
}
