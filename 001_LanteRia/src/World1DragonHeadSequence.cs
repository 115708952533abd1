using UnityEngine;

/// <summary>
/// Dragon head sequence script used only for world 1.
/// Similar to generic head sequence, but with extra VFX and with a special case for Chemo interrupts
/// </summary>
[AddComponentMenu("Head Sequence/World 1 Head Sequence")]
public class World1DragonHeadSequence : DragonHeadSequence
{

    #region Components
    [SerializeField]
    private DeadHeadMatController matController = null;

    #endregion

    #region loose variables

    /// <summary>
    /// The index of the wiggle for Chemo interrupts
    /// </summary>
    private int wiggleIndex = 0;

    #endregion

    protected override bool DoAttackInput()
    {
        // Only the MOON tooth moves the wiggle index on a hit.
        if (toothType == jPowerUpManager.DragonToothType.MOON)
        {
            //if we're doign a chemo interrupt increment the wiggle index
            //need to get this info before we call base.DoAttackInput, because Chemo could be set to false after this call
            bool didAttack = base.DoAttackInput();
            if (didAttack)
                IncrementWiggleIndex();

            return didAttack;
        }

        return base.DoAttackInput();

    }


    /// <summary>
    /// An active LIGHT sword or bread adds 10% damage before the base modifiers; ghosts get bread
    /// feedback and everyone else sword feedback.
    /// </summary>
    protected override float ApplyItemDamageModifiers(float initialDamage)
    {

        float damage = initialDamage;
        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActiveSwordOrBread(jEnemy.SideOfTheForce.LIGHT))
        {
            damage *= 1.1f;
            if (jCharInterface.instance.WhoAmI == Character.Syd)
                jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.BREAD_LIGHT, false);
            else
                jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SWORD_LIGHT, false);
        }

        // The material controller is told on every damage calculation, whether or not the bonus
        // applied.
        if (matController != null)
            matController.OnApplyDamage();



        return base.ApplyItemDamageModifiers(damage);
    }

    /// <summary>
    /// With MOON, wiggles follow ChemoWiggleTimes in turn; otherwise the base timing is used.
    /// </summary>
    protected override void DoWiggleCheck()
    {
        //if we're doing a chemo interrupt check, do chemo wiggle checking
        if (toothType == jPowerUpManager.DragonToothType.MOON)
        {
            if (timeSinceLastWiggle > data.ChemoWiggleTimes[wiggleIndex])
            {
                DoIntermittentWiggle();
                timeSinceLastWiggle = 0;

                IncrementWiggleIndex();
            }
        }
        else
        {
            base.DoWiggleCheck();
        }
    }

    /// <summary>
    /// Wraps to 0 so the index always stays inside ChemoWiggleTimes.
    /// </summary>
    private void IncrementWiggleIndex()
    {
        wiggleIndex += 1;
        if (wiggleIndex >= data.ChemoWiggleTimes.Length)
            wiggleIndex = 0;
    }

}
