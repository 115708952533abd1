/*
 * Platform that eases its z rotation back toward zero each frame, turning from whichever side is
 * nearer.
 */
using UnityEngine;

public class FloatingPlat : MonoBehaviour
{
    public float BackToVertSpeed = 5.5f;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        float newZ = transform.rotation.eulerAngles.z;

        if (newZ > 1.0f && newZ < 180.0f)
        {
            // The step scales with the angle: at 10 degrees, speed 5.5 and a 0.02 s frame, the
            // angle drops by 1.1 degrees; 1 degree or less is left alone.
            newZ -= Time.deltaTime * newZ * BackToVertSpeed;
        }

        if (newZ > 180.0f && newZ < 360.0f)
        {
            newZ += Time.deltaTime * (360.0f - newZ) * BackToVertSpeed;
        }

        Vector3 rot = new Vector3(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, newZ);
        transform.rotation = Quaternion.Euler(rot);
    }

}
