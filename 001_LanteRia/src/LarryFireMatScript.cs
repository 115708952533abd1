/*
 * Blends six fire-shader floats on this renderer's own material instance. Each frame,
 * powerIntensity moves them between the values the material held at Awake and the public target
 * values.
 */
using UnityEngine;

public class LarryFireMatScript : MonoBehaviour
{
	[HideInInspector]
	public float powerIntensity;

	private Material m_fireMat;


	//set values for the max power
	public float targetDistortVal = .33f;
	public float targetIntensityVal = 3f;
	public float targetOffsetXVal = .06f;
	public float targetOffsetYVal = .06f;
	public float targetScaleVal = .88f;
	public float targetRampVal = 1.44f;

	//default vals
	private float m_defaultDistortionVal = .15f;
	/// <summary>
	/// These are overwritten in Awake with the material's own values, so they only matter before
	/// Awake runs.
	/// </summary>
	private float m_defaultIntensityVal = 1.5f;
	private float m_defaultOffsetX = .03f;
	private float m_defaultOffsetY = .06f;
	private float m_defaultScale = 1f;
	private float m_defaultRampMult = 1.66f;
	
	void Awake()
	{
		//grab the material
		m_fireMat = gameObject.GetComponent<Renderer>().material;

		//find the default material values
		m_defaultDistortionVal = m_fireMat.GetFloat("_DistortionMult");
		m_defaultIntensityVal = m_fireMat.GetFloat("_ColorIntense");
		m_defaultOffsetX = m_fireMat.GetFloat("_AdjustOffsetU");
		m_defaultOffsetY = m_fireMat.GetFloat("_AdjustOffsetV");
		m_defaultScale = m_fireMat.GetFloat("_AdjustScale");
		m_defaultRampMult = m_fireMat.GetFloat("_RampPower");
	}

	// Update is called once per frame
	void Update ()
	{
		// For example, with distortion .15 at Awake, a target of .33 and powerIntensity .5, the
		// shader gets .24.
		float newDistortVal = Mathf.Lerp(m_defaultDistortionVal, targetDistortVal, powerIntensity);
		float newIntensityVal = Mathf.Lerp(m_defaultIntensityVal, targetIntensityVal, powerIntensity);
		float newOffsetX = Mathf.Lerp(m_defaultOffsetX, targetOffsetXVal, powerIntensity);
		float newOffsetY = Mathf.Lerp(m_defaultOffsetY, targetOffsetYVal, powerIntensity);
		float newScale = Mathf.Lerp(m_defaultScale, targetScaleVal, powerIntensity);
		float newRampMult = Mathf.Lerp(m_defaultRampMult, targetRampVal, powerIntensity);

		// Written every frame, so any other change to these properties is replaced on the next
		// Update.
		m_fireMat.SetFloat("_DistortionMult", newDistortVal);
		m_fireMat.SetFloat("_ColorIntense", newIntensityVal);
		m_fireMat.SetFloat("_AdjustOffsetU", newOffsetX);
		m_fireMat.SetFloat("_AdjustOffsetV", newOffsetY);
		m_fireMat.SetFloat("_AdjustScale", newScale);
		m_fireMat.SetFloat("_RampPower", newRampMult);
	}
}
