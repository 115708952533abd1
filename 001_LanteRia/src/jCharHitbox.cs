using LanteRia;
using UnityEngine;

// the hitbox holder will automatically hit enemies, damaging them or getting damaged in the process
public class jCharHitbox : MonoBehaviour
{
    // local vars
    float invulnerableUntil;

    // auto attack
    void OnTriggerEnter(Collider other)
    {
        // if invulnerable, exit
        if (invulnerableUntil > Time.time)
            return;

        // if not an enemy (no script), exit
        jEnemy enemy = other.GetComponent<jEnemy>();
        if (enemy == null)
            return;

        // if enemy already knocked down, exit
        if (enemy.knockedDown)
            return;

        // if downsmash
        if (jCharInterface.instance.movement.doingDownSmash)
        {
            // Down smash destroys any enemy that reaches here, before power-up, slide or area
            // checks are made.
            enemy.ExplodeEnemyNow();
            jCharInterface.instance.ComboLogic();
            return;
        }

        // if cookie powerup
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
        {
            // Cookie contact with this bullet type is ignored entirely, so it neither explodes it
            // nor hurts the player.
            if (other.GetComponent<BrantBullet>() != null)
                return;
            enemy.ExplodeEnemyNow();
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.COOKIE);
            return;
        }

        // else, if mind control powerup and colliding with bullshitter
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.MIND_CONTROL))
        {
            // Under mind control, touching a bull shitter never hurts or kills it; it returns
            // before any later check.
            if (other.GetComponent<jBullShitter>() != null)
                return;
        }
        // else if slide kill
        if (enemy.canSlideKill && jCharInterface.instance.isSliding)
        {
            // Slide kills knock the enemy down instead of exploding it, and count toward enemy
            // kills.
            enemy.KnockDown(-4000, 200, -50, 0, jCharInterface.instance._rigidbody);
            jCharInterface.instance.enemyKills++;
            jCharInterface.instance.ComboLogic();
            return;
        }

        // if inside a block cave, ignore enemies that must not be hit there
        if (jCharInterface.instance.movement.inBlockCave)
        {
            // Tagged enemies are ignored in block caves only after slide kills, so a slide still
            // knocks them down.
            if (other.CompareTag("DontHitInsideCave"))
                return;
        }

        // if Lucky
        if (jCharInterface.instance.WhoAmI == Character.Syd)
        {
            // if Downdash
            jSydneyMovement sydney = (jSydneyMovement)jCharInterface.instance.movement;
            // The cast throws rather than yielding null if movement is another type, so this
            // relies on Lucky using this movement class.
            if (sydney != null &&
                sydney.CurrentJumpState == jSydneyMovement.JUMPSTATE.DOWNDASHJUMP &&
                enemy.canBounce)
            {
                // bounce
                enemy.ExplodeEnemyNow();
                jCharInterface.instance.TriggerBounce(enemy.bounceMultiplier, enemy);
                return;
            }
        }
        // if Sydney
        else
        {
            // if Sydney hitbox is on the enemy's side
            if (enemy.Side != jEnemy.SideOfTheForce.NONE)
            {
                // attack (delegate)
                if (jCharInterface.instance.movement.AttackEnemy(enemy))
                {
                    // if attack was successful, kill the enemy
                    enemy.ExplodeEnemyNow();
                    // An attack on an enemy with no side never happens, so such an enemy falls
                    // through to the damage checks.
                    return;
                }
            }
        }

        // not an attack, and damage - if shield powerup (and hitting the enemies projectiles exclusively) cancel the damage
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.SHIELD) &&
            other.gameObject.layer == LayerMask.NameToLayer("Bullet"))
            return;

        // if pocket section, damage only pocket section enemies (required for eggman enemies)
        if (jCharInterface.instance.movement.inPocketSection &&
            !other.CompareTag("PocketSectionEnemy"))
            return;

        // if we hit, damage
        if (enemy.baseDamage > 0)
            GotHurt(enemy);
    }

    /// <summary>
    /// Unlike contact hits, this skips any enemy, shield-bullet or pocket-section checks.
    /// </summary>
    public void AttemptDamage(int damage)
    {
        // No damage at all while a bull is referenced.
        if (jCharInterface.instance.movement.bullRef != null)
            return;


        if (invulnerableUntil < Time.time)
            GotHurt(damage);
    }

    // damaged
    public void GotHurt(int damage)
    {
        // set invulnerability time
        invulnerableUntil = Time.time + jCharInterface.instance.invulnTime;

        // if shield powerup, cancel damage
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.SHIELD))
        {
            // Flags that this shield loss came from a hit before the shield is switched off.
            jUIPowerUpManager.m_instance.shieldWasHitException = true;
            Singleton<jPowerUpManager>.instance.SetPowerUp(PowerUpType.SHIELD, false, 0);
            jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.SFXShieldHit);
            return;
        }

        // reset speed to min
        jCharInterface.instance.movement.SetSpeedToMin();

        // decrease rings from the player
        jCharInterface.instance.DoDamage(damage);
    }
    public void GotHurt(jEnemy myenemy)
    {
        GotHurt(myenemy.baseDamage);
    }

    // short invulnerabilty after revive
    public void SetReviveInvuln()
    {
        // Overwrites any longer hurt invulnerability still running.
        invulnerableUntil = Time.time + jCharInterface.instance.reviveInvulnTime;
    }
}
