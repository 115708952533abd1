/*
 * Slides the object along world X at MoveSpeed units per second.
 */
using UnityEngine;

public class mMoveHead : MonoBehaviour {
    public float MoveSpeed;
	void Start () {
	}
	void Update () {
        transform.position += new Vector3(Time.deltaTime * MoveSpeed,0,0);
	}
}
