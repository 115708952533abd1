/*
 * Moves this object's y to 40 units below the top water plus 0.41 of the camera's height above
 * that water; x and z stay as they are.
 */
using UnityEngine;

public class FrontDragonWater : MonoBehaviour
{
    public GameObject TopWaterObject;
    public GameObject CameraObject;

    void Start()
    {

    }

    void Update()
    {
        Vector3 diffVec = CameraObject.transform.position - TopWaterObject.transform.position;
        float dist = diffVec.magnitude;
        Vector3 newPos = transform.position;
        newPos.y = (TopWaterObject.transform.position.y - 40) + (((CameraObject.transform.position.y - TopWaterObject.transform.position.y) * 0.41f));

        transform.position = newPos;
    }
}
