/*
 * Each frame, plays the contact particles and tints the shield when this object's height falls in
 * a band around any tagged beam, else stops them and blackens the shield.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BeamContactPlayer : MonoBehaviour
{
	public Material shieldMaterial;
	public ParticleSystem parentContactEffect;
	public Color shieldContactColor;
	public GameObject[] benBeamObjects;
	public float beamMaxHeight = 1.0f;
	public float beamMinHeight = 1.0f;

	void Start()
	{
		benBeamObjects = GameObject.FindGameObjectsWithTag("BenBeam");
	}
	
	void Update ()
	{
		foreach(var beam in benBeamObjects)
		{
			if(beam!=null)
			{
				// Beam at y=5 with both margins 1: band runs 4 to 6, inclusive at both ends.
				var BeamLowerHeight = (beam.transform.position.y)-beamMinHeight;
				var BeamHighHeight = (beam.transform.position.y)+beamMaxHeight;
				
				if(transform.position.y<=BeamHighHeight)
					if(transform.position.y>=BeamLowerHeight)
					{
						parentContactEffect.Play();
						shieldMaterial.SetColor("_ShieldColor",shieldContactColor);
						// First match ends the frame.
						return;
					}
			}
		}
		// No beam is in range, so the contact effect stops.
		parentContactEffect.Stop();
		shieldMaterial.SetColor("_ShieldColor",Color.black);
	}
}
