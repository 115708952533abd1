/*
 * Copies the chosen sorting layer and order onto this renderer every frame, in edit mode and in
 * play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParticleSort : MonoBehaviour
{
    public int OrderInLayer;
    public string sortingLayer = "Background";

	// Update is called once per frame
	void Update ()
	{
	    GetComponent<Renderer>().sortingLayerName = sortingLayer;
	    GetComponent<Renderer>().sortingOrder = OrderInLayer;
	}
}
