using UnityEngine;

/// <summary>
/// Director for the world 4 boss sequence.
/// Handles wiggles and has special cases for 4-3 & 4-4 Boss
/// </summary>
public class World4DragonHeadSequence : DragonHeadSequence
{

    #region Inspector Variables (TWEEKABLES)
    [HeaderAttribute("4-3")]
    [SerializeField] GameObject eyeLid = null;

    [HeaderAttribute("4-4")]
    [SerializeField] tk2dSprite pieceToFadeOnAttack = null;

    #endregion

    #region loose variables

    /// <summary>
    /// The index of the wiggle for Chemo interrupts
    /// </summary>
    private int wiggleIndex = 0;

    private Color c;

    #endregion


    protected override bool DoAttackInput()
    {
        bool didAttack = base.DoAttackInput();
        if (didAttack)
        {
            if(data.incrementWigglesInterruptDamage)
                IncrementWiggleIndex();

            //speical case - lerp the skin color when a power is used
            if (toothType == jPowerUpManager.DragonToothType.WORLD_4_4)
            {
                c = pieceToFadeOnAttack.color;
                c.a = DragonHealth;
                pieceToFadeOnAttack.color = c;
            }

        }

        return didAttack;
    }

    public override void DealDamage(float damage)
    {
        base.DealDamage(damage);

        if (DragonHealth <= 0)
            return;

        //if we're not a chemo interrupt, increment the wiggle index after dealing damage
        if (!data.incrementWigglesInterruptDamage)
            IncrementWiggleIndex();
    }


    protected override void DoWiggleCheck()
    {
        if (timeSinceLastWiggle > data.ChemoWiggleTimes[wiggleIndex])
        {
            DoIntermittentWiggle();
            timeSinceLastWiggle = 0;

            IncrementWiggleIndex();
        }
    }

    private void IncrementWiggleIndex()
    {
        wiggleIndex += 1;
        if (wiggleIndex >= data.ChemoWiggleTimes.Length)
            wiggleIndex = 0;
    }

    protected override void OnDragonDeath()
    {
        base.OnDragonDeath();

        // Only the 4-3 boss uses the eyelid, so eyeLid must be set for that tooth type.
        if (toothType == jPowerUpManager.DragonToothType.WORLD_4_3)
            eyeLid.SetActive(false);
    }
}
