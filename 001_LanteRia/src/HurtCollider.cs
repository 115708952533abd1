/*
 * Damages the player when a collider tagged PLDamageCollider meets this trigger. On entry, the
 * magma variant needs the game outside the level editor, magma active and the player grounded, and
 * also calls MagmaHit. Other colliders skip damage inside the block cave when tagged
 * DontHitInsideCave, and while the cookie power-up is active they explode the parent enemy
 * instead. OnTriggerStay repeats damage every physics step when doTriggerStay or magma is set,
 * without the ground or cookie checks.
 */
using UnityEngine;
using LanteRia;

// Added to objects to have it cause flinches or effect Sydney health!
public class HurtCollider : MonoBehaviour
{
	#region REFERENCES
	[SerializeField] private int damage = 1;
	[SerializeField] private bool slamDownOnHit;
	[SerializeField] private bool isWorld5Magma;
	[SerializeField] private bool ignoreCookie;
	[SerializeField] private bool doTriggerStay;
    /// <summary>
    /// Checked and set only in OnTriggerEnter; OnTriggerStay ignores it.
    /// </summary>
    [SerializeField] private bool onlyHurtOnce;
    private bool hasHurtPlayer;
	#endregion

	public Collider _collider { get; private set; }

    void Awake()
    {
        _collider = GetComponent<Collider>();
    }
	void OnTriggerEnter(Collider col)
	{
        if (onlyHurtOnce && hasHurtPlayer) {
            return;
        }

		if (col.CompareTag("PLDamageCollider"))
		{
			if (isWorld5Magma)
			{
				if(LoadingManager.CurrentGameState == GameState.LevelEditor 
					|| !EarthNightBG.instance.magmaActive)
				{
					return;
				}
				if(!jCharInterface.instance.movement.m_bOnGround)
				{
					return;
				}
				EarthNightBG.instance.MagmaHit();
			}
			else
			{
				// So enemies and Sydney don't glitch out if they're inside the cave.
				if (jCharInterface.instance.movement.inBlockCave && CompareTag("DontHitInsideCave"))
				{
					return;
				}
				// Returns even without a jEnemy parent, so an active cookie always prevents the
				// damage in this branch.
				if (!isWorld5Magma && !ignoreCookie && (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE)))
				{
					jEnemy e = GetComponentInParent<jEnemy>();
					if (e != null)
					{
						e.ExplodeEnemyNow();
						jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.COOKIE);
					}
					return;
				}
			}
            // Set before AttemptDamage is called.
            hasHurtPlayer = true;
			jCharInterface.instance.charHitBox.AttemptDamage(damage);
			if (slamDownOnHit)
			{
				jCharInterface.instance.movement.StartFall(true, true);
			}
		}
	}
	
	void OnTriggerStay(Collider col)
	{
		if (!doTriggerStay && !isWorld5Magma)
		{
			return;
		}
		
		if (col.CompareTag("PLDamageCollider"))
		{
			if (isWorld5Magma)
			{
				if (LoadingManager.CurrentGameState == GameState.LevelEditor
					|| !EarthNightBG.instance.magmaActive)
				{
					return;
				}
			}
			// So enemies and Sydney don't glitch out if they're inside the cave.
			if (jCharInterface.instance.movement.inBlockCave && CompareTag("DontHitInsideCave"))
			{
				return;
			}
			jCharInterface.instance.charHitBox.AttemptDamage(damage);
			if (isWorld5Magma)
			{
				EarthNightBG.instance.MagmaHit();
			}
		}
	}
}
