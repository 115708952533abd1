using UnityEngine;

/// <summary>
/// Runs in edit mode too, so transparent sprites sort orthographically in the editor.
/// </summary>
[ExecuteInEditMode]
public class CamSortMode : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
        GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
