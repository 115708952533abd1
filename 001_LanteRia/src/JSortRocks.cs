using UnityEngine;

/// <summary>
/// Sorts the renderer behind or in front depending on z relative to the grandparent.
/// </summary>
public class JSortRocks : MonoBehaviour {

    private float parrentZ;

	// Use this for initialization
	void Start () {
        // Requires two levels of parents; their z is read once, here.
        parrentZ = transform.parent.parent.position.z;
	}
	
	// Update is called once per frame
	void Update () {
        if (transform.position.z > parrentZ)
            GetComponent<Renderer>().sortingLayerName = "PlayfieldBG";
        else
            GetComponent<Renderer>().sortingLayerName = "Foreground";
	}
}
