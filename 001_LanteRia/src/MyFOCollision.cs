/*
 * Breaks a fractured block platform when anything enters its trigger. Awake caches the parent
 * BlockCavePlatform and every child FracturedChunk. On entry, the owner is notified and the break
 * sound plays. Every remaining chunk is then impacted at the other collider's position with
 * fForce, and COOKIE powerup-used feedback is shown.
 */
using UnityEngine;

public class MyFOCollision : MonoBehaviour
{
	FracturedChunk[] cashedChunks;

	private BlockCavePlatform owner;

	public float fForce = 5f;

	void Awake()
	{
		owner = GetComponentInParent<BlockCavePlatform>();

		// Cached once, so chunks added later are not impacted; destroyed chunks are skipped by the
		// null check below.
		cashedChunks = GetComponentsInChildren<FracturedChunk>();
	}

	void ImpactChildren(Vector3 _Loc, float _Mag)
	{
		jMusic.m_instance.PlayBlockBreakSFX();
		
		if(cashedChunks != null)
		{
			foreach (FracturedChunk cc in cashedChunks)
			{
				if (cc != null)
				{
					// Every chunk gets the same fForce.
					cc.Impact(_Loc, fForce, 0f, true );
				}
			}
		}
	}

	void OnTriggerEnter(Collider _Other)
	{
		owner.BlockPlatformFractured();

		ImpactChildren(_Other.transform.position, fForce);

		jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.COOKIE, false);
	}
}
