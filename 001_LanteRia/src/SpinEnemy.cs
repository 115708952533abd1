using UnityEngine;

/// <summary>
/// Spins about its own Z axis by a fixed angle each frame, so speed depends on frame rate.
/// </summary>
public class SpinEnemy : MonoBehaviour
{
    public float SpeedOfSpin = 5.0f;
	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        transform.RotateAround(transform.position, new Vector3(0, 0, 1), SpeedOfSpin);
	}
}
