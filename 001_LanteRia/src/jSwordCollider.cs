/*
 * Runs the sword hitbox: SwordOn and SwordOff switch the cached BoxCollider. A hit is ignored
 * during a down smash or while the COOKIE power-up is active. Otherwise a jEnemy whose side is not
 * NONE is attacked, and it explodes after 0.15 s if AttackEnemy returns true.
 */
using System.Diagnostics.Contracts;

using LanteRia;
using UnityEngine;

public class jSwordCollider : MonoBehaviour
{
    private BoxCollider _collider;

    private void Awake()
    {
        _collider = GetComponent<BoxCollider>();
    }

    public void SwordOn()
    {
        _collider.enabled = true;
    }

    public void SwordOff()
    {
        _collider.enabled = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (jCharInterface.instance.movement.doingDownSmash) return;

        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE)) return;

        var enemy = other.GetComponent<jEnemy>();
        if (enemy)
        {
            // While the player is in a block cave, enemies tagged DontHitInsideCave cannot be hit.
            if (jCharInterface.instance.movement.inBlockCave && enemy.CompareTag("DontHitInsideCave"))
                return;

            if (enemy.Side != jEnemy.SideOfTheForce.NONE)
            {
                if (jCharInterface.instance.movement.AttackEnemy(enemy))
                {
                    enemy.ExplodeEnemyIn(0.15f);
                }
            }
        }
    }
}
