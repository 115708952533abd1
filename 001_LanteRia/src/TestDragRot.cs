/*
 * Keeps this object on the player transform's position, every frame.
 */
using UnityEngine;

public class TestDragRot : MonoBehaviour {
	
	public Transform playertrans;

	
	void Start () {
        transform.position = playertrans.position;
    }
	
	
	void Update () {
        transform.position = playertrans.position;
    }
}
