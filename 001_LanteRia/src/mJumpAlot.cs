/*
 * After each half second of accumulated time, applies a force of 400 downward along Y to the
 * attached Rigidbody and resets the timer.
 */
using UnityEngine;

public class mJumpAlot : MonoBehaviour {

    public float TimePassed;

    void Start()
    {
        TimePassed = 0;
    }
	void Update () {
        TimePassed += Time.deltaTime;
        if(TimePassed > 0.5f)
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            rb.AddForce(new Vector3(0,-400,0));
            TimePassed = 0f;
        }
	}
}
