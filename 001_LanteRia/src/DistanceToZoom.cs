/*
 * Zooms the camera in as the player nears this object, scaling linearly from the outer ring to the
 * inner ring. It can lift the camera's zoom limit while the player is in range, then restores the
 * limit state captured at spawn.
 */
using UnityEngine;

public class DistanceToZoom : MonoBehaviour
{
	[SerializeField]
	private float outerRingRadius = 300f;

	[SerializeField]
	private float innerRingRadius = 150f;

	[SerializeField]
	private float zoomAmount = 100f;

	[SerializeField]
	private bool disableZoomLimit;

	[SerializeField]
	private bool showGizmos;

	private float baseZoom;

	private float donutSize;

	private bool wasZoomLimitDisabled;

	public bool turnedOff
	{
		get;
		set;
	}

	private void Awake()
	{
		donutSize = outerRingRadius - innerRingRadius;
	}

	private void OnSpawned()
	{
		baseZoom = CameraManager.instance.zoomOut;
		wasZoomLimitDisabled = CameraManager.instance.disableZoomLimit;
	}

	private void Update()
	{
		float num = Vector3.Distance(base.transform.position, jCharInterface.instance._transform.position);
		if (!turnedOff && num <= outerRingRadius)
		{
			// Zoom applies only if zoomAmount exceeds the spawn-time zoom or the player is right
			// of this object.
			if (zoomAmount > baseZoom || jCharInterface.instance._transform.position.x > base.transform.position.x)
			{
				float num2 = outerRingRadius - num;
				// With the default radii, a distance of 225 gives t=0.5 and value=50; inside the
				// inner ring, Lerp clamps the value at zoomAmount.
				float t = num2 / donutSize;
				float value = Mathf.Lerp(0f, zoomAmount, t);
				if (disableZoomLimit)
				{
					CameraManager.instance.disableZoomLimit = true;
				}
				CameraManager.instance.SetZoom(0f - value, CameraManager.instance.desiredXOffset);
			}
		}
		else if (disableZoomLimit)
		{
			CameraManager.instance.disableZoomLimit = wasZoomLimitDisabled;
		}
	}
}
