using UnityEngine;
using System.Collections;

/// <summary>
/// The Dragon Head sequence for World 3.
/// Handles Dragon Wiggles, and has a special case for the Chemo interrupt
/// </summary>
[AddComponentMenu("Head Sequence/World 3 Head Sequence")]
public class World3DragonHeadSequence : DragonHeadSequence
{
    /// <summary>
    /// Wiggle index for chemo interrupts
    /// </summary>
	private int wiggleIndex = 0;

    /// <summary>
    /// Only when incrementWigglesInterruptDamage is set does a hit move the wiggle index; otherwise
    /// DealDamage does it.
    /// </summary>
    protected override bool DoAttackInput()
    {
        //if we're doign a chemo interrupt increment the wiggle index
        bool didAttack = base.DoAttackInput();
        if (didAttack && data.incrementWigglesInterruptDamage)
            IncrementWiggleIndex();

        return didAttack;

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

    //Bosses in world 3 depend on the lights, so they do less damage if the more lights are off
    protected override float CalcDamageDealt()
    {
        float initialDamage = base.CalcDamageDealt();

        //dont modify the damage on a default damage push
        if (initialDamage >= 1)
            return initialDamage;

        int damageIndex = MyDragonHead.currentLightOn - 1;
		// With 0 or 1 lights on, damage becomes 10%; with 2, 25%; with 3, 50%; with 4 it stays the
		// same. For example, 0.4 with two lights gives 0.1.
		switch(MyDragonHead.currentLightOn)
		{
		case 0:
		case 1: initialDamage *=  0.1f;
			break;
		case 2: initialDamage *= 0.25f;
			break;
		case 3: initialDamage *= 0.5f;
			break;
		case 4: break;
		}
        return initialDamage;
    }

    public override void DealDamage(float damage)
    {
        base.DealDamage(damage);

        // Once the dragon is dead the wiggle index no longer moves.
        if (DragonHealth <= 0)
            return;

        //if we're on world 3 and we're not doing a chemo interrupt, increment the wiggle index after dealing damage
        if (!data.incrementWigglesInterruptDamage)
            IncrementWiggleIndex();

    }

    protected override void OnDragonDeath()
    {
        base.OnDragonDeath();

        // SkyManager is checked for null here, but DoJumpOff calls it without a check.
        if (LanteRia.Singleton<SkyManager>.instance != null)
            LanteRia.Singleton<SkyManager>.instance.andrettiKilled = true;

        MyDragonHead.ChemoAllLightsOff();
    }


    protected override IEnumerator DoJumpOff()
    {
        LanteRia.Singleton<SkyManager>.instance.JumpedOffAndretti();

        yield return StartCoroutine(base.DoJumpOff());

    }

    private void IncrementWiggleIndex()
    {
        wiggleIndex += 1;
        if (wiggleIndex >= data.ChemoWiggleTimes.Length)
            wiggleIndex = 0;
    }
}
