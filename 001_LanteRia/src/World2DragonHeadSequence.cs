using UnityEngine;

/// <summary>
/// The dragon head sequence for world 2
/// Very similar to the generic sequence, but has some extra VFX
/// </summary>
[AddComponentMenu("Head Sequence/World 2 Head Sequence")]
public class World2DragonHeadSequence : DragonHeadSequence
{


    /// <summary>
    /// An active DARK sword or bread adds 10%, then the base modifiers are applied.
    /// </summary>
    protected override float ApplyItemDamageModifiers(float initialDamage)
    {

        float damage = initialDamage;
        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActiveSwordOrBread(jEnemy.SideOfTheForce.DARK))
        {
            damage *= 1.1f;
            if(jCharInterface.instance.WhoAmI == Character.Syd)
                jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.BREAD_DARK, false);
            else
                jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SWORD_DARK, false);


        }

        return base.ApplyItemDamageModifiers(damage);
    }

    //Modify the damage based on the level of the tooth
    protected override float CalcDamageDealt()
    {
        // Always starts from MesoDamageDealt, whatever the tooth.
        float initialDamage = data.MesoDamageDealt;
        return ApplyItemDamageModifiers(initialDamage);
    }
}
