/*
 * Puts this particle system's renderer and each direct child's into the given sorting layer and
 * order.
 */
using UnityEngine;

public class jManualLayerAdjust : MonoBehaviour 
{
    public string layer;
    public int orderInLayer;
    
    void Start()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = layer;
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = orderInLayer;

        // Every direct child must have a ParticleSystem and a Renderer.
        foreach (Transform T in transform) 
        {
            T.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = layer;
            T.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = orderInLayer;
        }
    }
}
