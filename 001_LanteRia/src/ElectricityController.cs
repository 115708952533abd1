/*
 * Holds this effect at the world rotation it had on Awake, whatever its parent does. Each frame it
 * also picks a sorting layer from the way the parent faces.
 */
using UnityEngine;

public class ElectricityController : MonoBehaviour
{
	private Quaternion m_defaultRotation;
    
    void Awake()
	{
		m_defaultRotation = transform.rotation;
		gameObject.GetComponent<Renderer>().sortingLayerName = "Foreground";
	}

	// Update is called once per frame
	void Update ()
	{
		transform.rotation = m_defaultRotation;
		SetSortingLayer();
	}

	void SetSortingLayer()
	{
		var playerForwardVec = transform.parent.transform.forward;
		var cameraForwardVec = Vector3.forward;

		var dotProd = Vector3.Dot(playerForwardVec, cameraForwardVec);
		
		// A parent facing (0,0,-1) gives -1 and Foreground; a parent facing sideways gives 0 and
		// PlayfieldBG.
		if (dotProd < 0)
			gameObject.GetComponent<Renderer>().sortingLayerName = "Foreground";
		else
			gameObject.GetComponent<Renderer>().sortingLayerName = "PlayfieldBG";
	}
}
