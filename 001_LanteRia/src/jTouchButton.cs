using UnityEngine;

/// <summary>
/// Has no behaviour. Both Start and Update are empty.
/// </summary>
public class jTouchButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
