/*
 * On start, detaches this object so it moves independently of its parent.
 */
using UnityEngine;

public class TempUnparentArm : MonoBehaviour {
	
	void Start () {
        transform.parent = null;
	}
	
	void Update () {
	
	}
}
