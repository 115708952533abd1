/*
 * Wraps a TrailRenderer that is hidden at start by a zero trail time. Callers set its length, and
 * set its width as a multiple of the starting width.
 */
using UnityEngine;

public class PlayerTrail : MonoBehaviour 
{
	TrailRenderer trailRenderer;
	float defaultWidth;

	void Awake() 
	{
		trailRenderer = GetComponent<TrailRenderer>();
		defaultWidth = trailRenderer.startWidth;

		//turn em off by default;
		trailRenderer.time = 0.0f;
	}

	public void TrailLength(float time) {
		trailRenderer.time = time;
	}

	public void SetTrailWidth(float scale) {
		float val = defaultWidth * scale;
		trailRenderer.endWidth = val;
		trailRenderer.startWidth = val;
	}
}
