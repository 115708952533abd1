using UnityEngine;

/// <summary>
/// Slides this object along world x from where it started, at movementSpeed units per second.
/// </summary>
public class DragonSpiral : MonoBehaviour
{
    public float StartTime;
    Vector3 StartPosition;
    float TimePassed;
    Transform Playertransform;
    static float NewposX;

    //sine values
    static float WaveLength = 1.5f;
    static float WaveSize = 220; //220 for low wave, 150 for high wave
    static float sliderval = 84;
    //170 for low wave, 84 for high wave
    static float xdist = 0.5f;
    //0.5f for low wave, 1.6f for high wave


    // Use this for initialization
    void Start()
    {
        StartPosition = transform.position;
        // Throws at start if no object is tagged Player.
        Playertransform = GameObject.FindGameObjectWithTag("Player").transform;
        TimePassed = 0;
    }

    void FixedUpdate()
    {
        // Inside FixedUpdate, deltaTime gives the fixed step, so travel follows physics time.
        TimePassed += Time.deltaTime;
        transform.position = new Vector3(StartPosition.x + TimePassed * movementSpeed, StartPosition.y, StartPosition.z);
    }

    public float movementSpeed;

}
