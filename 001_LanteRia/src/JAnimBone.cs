/*
 * Moves a spine bone with a shared sine-wave source. The bone index is the number after "Spine_"
 * in the object name. Each physics step the bone is reset to its start rotation, then offset from
 * its start position along its up axis by the bone data's x. The y value of the bone data is added
 * to its z rotation.
 */
using UnityEngine;

public class JAnimBone : MonoBehaviour
{
	public bool bLoop;

	int nBone;
	Quaternion startRot;
	Vector3 startPos;

	Quaternion startWorldRot;

	public float PositionOffset;
	
	public Quaternion StartWorldRot { get { return startWorldRot; } set { startWorldRot = value; } }

	private const string SPINE = "Spine_";

	[SerializeField] private bool useLocalPosForNonDragonHack;
	
	void Start()
	{
		// On a failed parse nBone is left at 0.
		if (!int.TryParse(name.Substring(SPINE.Length), out nBone))
		{
		}

		if (bLoop)
		{
			// Looping bones are remapped into 0 to 11, with 12 for Spine_0; e.g. Spine_5 gives
			// 115, which is reduced by 12 nine times to 7.
			nBone = 120 - nBone;
			if (nBone == 120)
				nBone = 12;
			else
			{
				while (nBone > 11)
					nBone -= 12;
			}
		}
	
		startPos = useLocalPosForNonDragonHack ? transform.localPosition : transform.position;

		startRot = transform.localRotation;
		startWorldRot = transform.rotation;
	}
	
	private void FixedUpdate()
	{
		transform.localRotation = startRot;

		if (useLocalPosForNonDragonHack)
			transform.localPosition =
				startPos + transform.up * jSineWave.mInstance.GetBoneData(nBone).x;
		else
			transform.position =
				startPos + transform.up * jSineWave.mInstance.GetBoneData(nBone).x;

		transform.localRotation = Quaternion.Euler(startRot.eulerAngles.x, startRot.eulerAngles.y,
			startRot.eulerAngles.z + jSineWave.mInstance.GetBoneData(nBone).y);
	}
}
