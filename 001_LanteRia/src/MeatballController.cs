/*
 * Moves one swarm member around a randomly sized, randomly tilted ellipse and turns its eye toward
 * the player. Setup must run before anything moves; until then Update returns straight away.
 */
using UnityEngine;

public class MeatballController : MonoBehaviour {
    [SerializeField] private Transform eye;
    [SerializeField] private float baseEyeRadius = 1.25f;

    Vector3 swarmCenter;
    float ovalAngle;
    /// <summary>
    /// Angles are in degrees. orbitSpeed is in degrees per second and negative when orbitClockwise
    /// is false.
    /// </summary>
    float currentAngle, orbitSpeed;
    float orbitOvalWidth, orbitOvalHeight;
    bool setupDone;
    Vector3 eyeAnchorPos;
    float scaledEyeRadius;
	
    void Awake() {
        // The eye's authored local position is the anchor it is offset from.
        eyeAnchorPos = eye.localPosition;
    }

	void Update () {
        if(!setupDone)
            return;

        currentAngle += orbitSpeed * Time.deltaTime;
        transform.position = GetPositionOnOval(currentAngle);

        Vector3 eyeDir = (jCharInterface.instance._transform.position - transform.position).normalized;
        // The eye sits scaledEyeRadius away from its anchor, along the direction to the player.
        eye.localPosition = eyeAnchorPos + eyeDir * scaledEyeRadius;
	}

    public void Setup(Vector3 center, float minDistFromCenter, float maxDistFromCenter, float minOrbitSpeed, float maxOrbitSpeed, bool orbitClockwise) {
        this.swarmCenter = center;
        orbitOvalWidth = Random.Range(minDistFromCenter, maxDistFromCenter);
        orbitOvalHeight = Random.Range(minDistFromCenter, maxDistFromCenter);
        orbitSpeed = Random.Range(minOrbitSpeed, maxOrbitSpeed) * (orbitClockwise ? 1 : -1);
        // Random.Range with int arguments gives 0 to 359.
        currentAngle = Random.Range(0, 360);
        ovalAngle = Random.Range(0, 360);
        transform.position = GetPositionOnOval(currentAngle);
        eye.localPosition = eyeAnchorPos;
        setupDone = true;
        // The eye radius follows the X scale, which the spawner sets before calling Setup.
        scaledEyeRadius = baseEyeRadius * transform.localScale.x;
    }

    /// <summary>
    /// Returns a point on an axis-aligned ellipse, rotated by ovalAngle about Z around swarmCenter.
    /// For example, angle 90 with height 5 and ovalAngle 0 gives about center + (0, 5, 0).
    /// </summary>
    Vector3 GetPositionOnOval(float angle) {
        Quaternion rotation = Quaternion.Euler(0f, 0f, ovalAngle);
        Vector3 pivotPos = new Vector3(Mathf.Cos(Mathf.Deg2Rad * angle) * orbitOvalWidth,
        Mathf.Sin(Mathf.Deg2Rad * angle) * orbitOvalHeight);
        Vector3 finalPos = swarmCenter + rotation * pivotPos;
        return finalPos;
    }
}
