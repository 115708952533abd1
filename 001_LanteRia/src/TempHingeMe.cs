/*
 * Runs in edit mode too. Each frame it snaps this transform to the HingeJoint2D's connected body
 * position when one is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TempHingeMe : MonoBehaviour
{
    void Start ()
    {
     
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (GetComponent<HingeJoint2D>().connectedBody != null)
            transform.position = GetComponent<HingeJoint2D>().connectedBody.transform.position;
    }
}
