/*
 * Nine fog sprites held at the Trans alpha, spun slowly and moved by stored velocities. A
 * rigidbody in the trigger, far enough to the left, copies its velocity, scaled between 0.8 and
 * 1.0, into one row of three sprites chosen by its vertical offset.
 */
using UnityEngine;

public class FogStuff : MonoBehaviour
{
    public float Trans = 1.0f;
    public float Size = 72.0f;

    public GameObject[] FogSprites = new GameObject[9];
    Vector3[] FogVel = new Vector3[9];

    // Use this for initialization
    void Start()
    {
        // Both loops expect exactly nine sprites, at the same indices as FogVel.
        for (int Index = 0; Index < 9; Index += 1)
        {
            FogSprites[Index].GetComponent<Renderer>().material.color = new Color(1, 1, 1, Trans);
            FogSprites[Index].transform.localScale = new Vector3(Size, Size, Size);
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int Index = 0; Index < 9; Index += 1)
        {
            FogSprites[Index].GetComponent<Renderer>().material.color = new Color(1, 1, 1, Trans);
            // Each sprite turns 0.3 degrees per frame about its own position, so the spin speed
            // depends on frame rate.
            FogSprites[Index].transform.RotateAround(FogSprites[Index].transform.position, new Vector3(0, 0, 1), 0.3f);
            FogSprites[Index].transform.position += FogVel[Index] * 0.6f * Time.deltaTime;
        }
    }

    void OnTriggerStay(Collider collision)
    {
        Rigidbody hitbody = (Rigidbody)collision.GetComponent<Collider>().gameObject.GetComponent("Rigidbody");
        if (hitbody == null)
            return;
        Vector3 difVec = hitbody.transform.position - transform.position;
        // Only bodies more than 7 units left of the fog change the velocities; an offset of (-10,
        // 3) falls in the middle band and sets sprites 3 to 5.
        if (difVec.x < -7.0f)
        {
            if (difVec.y < -7.0f)
            {
                FogVel[0] = hitbody.velocity;
                FogVel[1] = hitbody.velocity * 0.9f;
                FogVel[2] = hitbody.velocity * 0.8f;
            }
            else if (difVec.y > 7.0f)
            {
                FogVel[6] = hitbody.velocity;
                FogVel[7] = hitbody.velocity * 0.8f;
                FogVel[8] = hitbody.velocity * 0.9f;
            }
            else
            {
                FogVel[3] = hitbody.velocity * 0.9f;
                FogVel[4] = hitbody.velocity;
                FogVel[5] = hitbody.velocity * 0.8f;
            }
        }
    }

}
