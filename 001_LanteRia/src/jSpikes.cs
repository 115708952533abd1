using UnityEngine;

/// <summary>
/// This class checks collisions with Player and Spike object, 
///  and sets accordingly to Player.
/// </summary>
public class jSpikes : MonoBehaviour
{

    public GameObject sphere;

    jBaseMovement BaseMovmentObj;
    // Use this for initialization
    void Start()
    {
        // The reference is cached, so Start and OnSpawned find the player only once per instance.
        if (BaseMovmentObj == null)
        {
            GameObject player = GameObject.FindWithTag("Player");
            BaseMovmentObj = player.GetComponent<jBaseMovement>();
        }
    }

    // Use if spawned.
    void OnSpawned()
    {
        if (BaseMovmentObj == null)
        {
            GameObject player = GameObject.FindWithTag("Player");
            BaseMovmentObj = player.GetComponent<jBaseMovement>();
        }
    }

    /// <summary>
    /// The player entering hurts the player, pushing along the spike's up axis.
    /// </summary>
    void OnTriggerEnter(Collider collision)
    {
        if (collision.GetComponentInParent<jBaseMovement>() != BaseMovmentObj)
            return;
        //Player was collided.
        BaseMovmentObj.HitSpikes(transform.up);

    }
}
