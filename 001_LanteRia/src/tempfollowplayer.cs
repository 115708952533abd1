using UnityEngine;

/// <summary>
/// Copies the target's X and Y each frame and keeps its own Z.
/// </summary>
public class tempfollowplayer : MonoBehaviour
{
    public Transform follow;
	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        transform.position = new Vector3(follow.position.x, follow.position.y, transform.position.z);
	}
}
