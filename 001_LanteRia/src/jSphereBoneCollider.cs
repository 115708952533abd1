/*
 * Tracks the animated bone that this trigger is touching, for the parent jBaseMovement. It caches
 * the touched collider and its JAnimBone so GetComponent runs only when the collider changes. On
 * entry it records the target z, the bone transform and the bone's start rotation. The default
 * angle is set only when grounded and not from a platform; while staying, only
 * defaultBoneAngleAlwaysUpdated follows the bone. Start must set Player before triggers fire.
 */
using UnityEngine;

public class jSphereBoneCollider : MonoBehaviour
{
	public float DesiredZPosition;
	public Transform BoneObject;
	public float DefaultBoneAngle;
	public float defaultBoneAngleAlwaysUpdated { get; private set; }
	public Quaternion DefaultRotation;
	public float LastBoneAngle;

	jBaseMovement Player;

	Collider currentOther;
	JAnimBone currentAnimBone;


	// Use this for initialization
	void Start()
	{
		Player = GetComponentInParent<jBaseMovement>();

		DesiredZPosition = transform.position.z;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (currentOther != other)
		{
			currentOther = other;
			currentAnimBone = other.GetComponent<JAnimBone>();
		}

		if (currentAnimBone != null)
		{
			// Target z is the bone's z minus its PositionOffset, so a bone at z 5 with offset 2
			// gives 3.
			DesiredZPosition = currentAnimBone.transform.position.z - currentAnimBone.PositionOffset;

			if (Player.m_bOnGround && !Player.WasOnPlatform())
			{
				DefaultBoneAngle = currentAnimBone.StartWorldRot.eulerAngles.z;
				defaultBoneAngleAlwaysUpdated = DefaultBoneAngle;
			}
			LastBoneAngle = currentAnimBone.StartWorldRot.eulerAngles.z;
			BoneObject = currentAnimBone.transform;
			DefaultRotation = currentAnimBone.StartWorldRot;
		}
	}

	private void OnTriggerStay(Collider other)
	{
		if (other != currentOther)
		{
			currentOther = other;
			currentAnimBone = other.GetComponent<JAnimBone>();
		}

		if (currentAnimBone != null)
		{
			defaultBoneAngleAlwaysUpdated = currentAnimBone.StartWorldRot.eulerAngles.z;
		}
	}
}
