/*
 * Turns the object a quarter degree per second each frame.
 */
using UnityEngine;

public class TempSpin : MonoBehaviour {
	
	void Start () {
	    
	}
	
	void Update () {
        transform.Rotate(transform.up, -Time.deltaTime * 0.25f);
	}
}
