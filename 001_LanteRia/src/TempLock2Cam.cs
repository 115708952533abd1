/*
 * Keeps this camera on the cam object's position every frame, also in edit mode, copying its
 * rotation only when bRot is set; a Camera component must sit on the same object.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TempLock2Cam : MonoBehaviour {

    public GameObject cam;
    public bool bRot;
    private float fRetVal;

    public float fDampTime;
	// Use this for initialization
	void Start () 
    {
        GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;

        transform.position = cam.transform.position;
        transform.rotation = cam.transform.rotation;
	}
	
	// Update is called once per frame
	void Update () 
    {
        transform.position = new Vector3(cam.transform.position.x , cam.transform.position.y , cam.transform.position.z);

        if(bRot)
        {
            transform.rotation = cam.transform.rotation;
        }

	}
}
