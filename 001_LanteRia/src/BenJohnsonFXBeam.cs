/*
 * Switches a beam effect on and off. The two public toggles flip beamOn, start or stop a mouth
 * particle effect and its first child, and start a coroutine. That coroutine slides the "_MaskTex"
 * offset of every beam renderer between 2 and 0. transitionAmount is shared by both directions, so
 * a reversed toggle resumes from the current offset, and a running routine quits once beamOn no
 * longer matches its direction.
 */
using UnityEngine;
using System.Collections;

public class BenJohnsonFXBeam : MonoBehaviour
{
	public bool beamOn;
	public ParticleSystem mouthSourceEffect;
	public Renderer[] beamObjects;

	/// <summary>
	/// Current mask offset, starting at the 2 end that the off routine returns to.
	/// </summary>
	private float transitionAmount = 2;

	void Awake()
	{
		SetBeamIntensity(false);
	}

	public void TurnBeamOn()
	{
		if (!beamOn)
		{
			beamOn = true;
			StartCoroutine(BeamEffectRoutine());
			mouthSourceEffect.Play();
			mouthSourceEffect.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
		}
	}

	public void TurnBeamOff()
	{
		if (beamOn)
		{
			beamOn = false;
			StartCoroutine(BeamEffectRoutine(false));
			mouthSourceEffect.Stop();
			mouthSourceEffect.transform.GetChild(0).GetComponent<ParticleSystem>().Stop();
		}
	}

	private IEnumerator BeamEffectRoutine(bool on = true)
	{
		if (on)
		{
			SetBeamIntensity();
			while (transitionAmount > 0)
			{
				// A later toggle has flipped beamOn, so the opposite routine now owns
				// transitionAmount.
				if (!beamOn) yield break;
				foreach (Renderer rend in beamObjects)
				{
					float next = Mathf.Lerp(transitionAmount, 0, Time.deltaTime);
					// Moves a deltaTime fraction of the way to 0, e.g. 2 becomes 1.96 at deltaTime
					// 0.02. Once float rounding stops it moving, it snaps to 0 so the loop can
					// end.
					transitionAmount = next == transitionAmount && Time.deltaTime > 0 ? 0 : next;
					rend.material.SetTextureOffset("_MaskTex", Vector2.right * transitionAmount);
				}
				yield return null;
			}
			foreach (Renderer rend in beamObjects)
			{
				rend.material.SetTextureOffset("_MaskTex", Vector2.zero);
			}
		}
		else
		{
			SetBeamIntensity(false);
			while (transitionAmount < 2)
			{
				if (beamOn) yield break;
				foreach (Renderer rend in beamObjects)
				{
					float next = Mathf.Lerp(transitionAmount, 2, Time.deltaTime);
					transitionAmount = next == transitionAmount && Time.deltaTime > 0 ? 2 : next;
					rend.material.SetTextureOffset("_MaskTex", Vector2.right * transitionAmount);
				}
				yield return null;

			}
			foreach (Renderer rend in beamObjects)
			{
				rend.material.SetTextureOffset("_MaskTex", Vector2.right * 2);
			}
		}
	}

	public void SetBeamIntensity(bool on = true)
	{
		if (on)
		{
			foreach (Renderer rend in beamObjects)
			{
				rend.material.SetFloat("_ColorIntense", 0.7f);
			}
		}
		else
		{
			foreach (Renderer rend in beamObjects)
			{
				rend.material.SetFloat("_ColorIntense", 0);
			}
		}
	}
}
