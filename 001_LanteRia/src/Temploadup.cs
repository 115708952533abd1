using UnityEngine;

/// <summary>
/// Loads the loader scene as soon as this object wakes.
/// </summary>
public class Temploadup : MonoBehaviour
{
    void Awake()
    {
        Application.LoadLevel("Loader - Mesosphere"); 
    }

	// Use this for initialization
	void Start ()
    {
	    
	}
	
	// Update is called once per frame
	void Update ()
    {
	    
	}
}
