/*
 * Every frame, even in edit mode, pins a fixed parent offset, unrotated.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TempMoonHax : MonoBehaviour {
	void Start () {
	
	}
	
	void Update () {
        transform.position = transform.parent.position + new Vector3(686f ,328f, 2000f);
        transform.rotation = Quaternion.identity;
    }
}
