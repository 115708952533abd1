/*
 * Fades this object's LensFlare from 0 up to maxBrightness over the first half of lifespan and
 * back down over the second half. The fade starts by itself at Start.
 */
using System.Collections;
using UnityEngine;

public class LightFlareController : MonoBehaviour
{
	public float lifespan = 1f;
	public float maxBrightness = 1f;

	private void Start()
	{
		StartCoroutine("LightFlare");
	}

	private IEnumerator LightFlare()
	{
		var flare = gameObject.GetComponent<LensFlare>();

		float startTime = Time.time;
		// Each half lasts lifespan / 2, e.g. 0.5 s for the default 1, so brightness is half of
		// maxBrightness 0.25 s in.
		float lerpTime = lifespan * 0.5f;
		while (Time.time - startTime < lerpTime)
		{
			float delta = (Time.time - startTime) / lerpTime;
			flare.brightness = Mathf.Lerp(0, maxBrightness, delta);
			yield return null;
		}
		flare.brightness = maxBrightness;

		startTime = Time.time;
		while (Time.time - startTime < lerpTime)
		{
			float delta = (Time.time - startTime) / lerpTime;
			flare.brightness = Mathf.Lerp(maxBrightness, 0, delta);
			yield return null;
		}

		flare.brightness = 0f;
	}
}
