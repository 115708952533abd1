/*
 * Sets this object's renderer sorting layer and order once at start.
 */
using UnityEngine;

public class jManualSortingLayer : MonoBehaviour 
{	
	public string layer;
	public int orderInLayer;

    void Start()
    {
        GetComponent<Renderer>().sortingLayerName = layer;
        GetComponent<Renderer>().sortingOrder = orderInLayer;
    }
}
