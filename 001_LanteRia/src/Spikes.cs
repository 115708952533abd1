using UnityEngine;

/// <summary>
/// Hurts the player once per entry of the damage collider, unless the player stands on a platform.
/// </summary>
public class Spikes : MonoBehaviour
{
    [SerializeField]
    int damage = 10;

    // prevent "doubletaps" since the spike has multiple colliders
    bool inBox = false;

    void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("PLDamageCollider"))
        {
            // The flag is set even when the platform check below skips damage, so standing on a
            // platform still blocks repeats.
            if (inBox) return;
            inBox = true;

            // if on platform, don't get hurt
            if (jCharInterface.instance.movement.m_bOnPlatform) return;

            // player took damage
            jCharInterface.instance.charHitBox.GotHurt(damage);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if(other.CompareTag("PLDamageCollider"))
        {
            inBox = false;
        }
    }
}
