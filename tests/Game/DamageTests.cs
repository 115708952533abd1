/*
 * Tests how the hero loses HP and dies in a world 1 run. StartRun loads the run, optionally with
 * power-ups unlocked, and Enemy places an enemy of a given damage onto the hero so their colliders
 * overlap. Each test then advances HostLoop and checks HP, the death state and what follows it.
 * The asserts expect the run to start the hero at 10 HP, with invulnerability after each hit.
 */
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class DamageTests : GameTest
    {
        // Stan in a world 1 run.
        static void StartRun(params PowerUpType[] unlocked)
        {
            GameKit.LoadScene(() => FightKit.BuildRun(false, unlocked));
            FightKit.Ready();
            // Standing on the ground, as the (here idle) movement would hold him.
            jCharInterface.instance._rigidbody.isKinematic = true;
        }

        // An enemy as its stage spawns it, moved onto the hero.
        static jEnemy Enemy(int damage)
        {
            GameObject go = new GameObject("Enemy");
            go.AddComponent<BoxCollider>();
            jEnemy enemy = go.AddComponent<jEnemy>();
            enemy.baseDamage = damage;
            // Placing the enemy on the hero's position makes both colliders overlap on the next
            // physics step.
            go.transform.position = jCharInterface.instance.transform.position;
            return enemy;
        }

        // G11
        [Fact]
        public void Enemy_hits_take_hp_and_the_hit_that_empties_it_ends_the_run_on_the_death_screen()
        {
            GameKit.Reset();
            StartRun();
            bool deathScreen = false;
            System.Action onDeathScreen = () => deathScreen = true;
            // OnDeathScreen is static, so the handler is removed in finally to stop it firing into
            // later tests.
            jCharInterface.OnDeathScreen += onDeathScreen;
            try
            {
                Enemy(4);
                HostLoop.Run(2);
                Assert.Equal(6, jCharInterface.instance.myHP);

                // Still invulnerable from the first hit.
                Enemy(4);
                HostLoop.Run(2);
                Assert.Equal(6, jCharInterface.instance.myHP);

                // After invulnTime passes, a 6-damage hit takes the remaining 6 HP to 0. The hero
                // dies and blocks all collisions.
                HostLoop.RunSeconds(jCharInterface.instance.invulnTime);
                Enemy(6);
                HostLoop.Run(2);
                Assert.Equal(0, jCharInterface.instance.myHP);
                Assert.True(jCharInterface.instance.dead);
                Assert.Equal(BlockCollisionsType.BlockAll, jCharInterface.instance.blockCollisionsType);

                // Five seconds later the death screen event has fired and time runs at normal
                // speed.
                HostLoop.RunSeconds(5f);
                Assert.True(deathScreen);
                Assert.Equal(1f, Time.timeScale);
            }
            finally
            {
                jCharInterface.OnDeathScreen -= onDeathScreen;
            }
        }

        [Fact]
        public void Spikes_hurt_once_per_entry_and_not_on_a_platform_and_hurt_colliders_deal_their_damage()
        {
            GameKit.Reset();
            StartRun();
            GameObject spikes = new GameObject("Spikes");
            spikes.AddComponent<BoxCollider>().isTrigger = true;
            // Spikes with damage 3 sit at the origin on the hero, leaving 7 HP.
            GameKit.Set(spikes.AddComponent<Spikes>(), "damage", 3);
            HostLoop.Run(2);
            Assert.Equal(7, jCharInterface.instance.myHP);

            // Leaving and coming back after the hurt time hurts again, unless on a platform.
            for (int i = 0; i < 2; i++)
            {
                // Moving the spikes away and waiting past invulnTime counts as leaving, so
                // returning counts as a new entry.
                spikes.transform.position = Vector3.right * 100f;
                HostLoop.RunSeconds(jCharInterface.instance.invulnTime + 0.1f);
                // The first pass, off a platform, hurts again: 7 - 3 = 4. The second pass sets
                // m_bOnPlatform, and HP stays at 4.
                jCharInterface.instance.movement.m_bOnPlatform = i == 1;
                spikes.transform.position = Vector3.zero;
                HostLoop.Run(2);
                Assert.Equal(4, jCharInterface.instance.myHP);
            }

            GameObject hurt = new GameObject("Hurt");
            hurt.AddComponent<BoxCollider>().isTrigger = true;
            // A hurt collider dealing 2 takes the hero from 4 to 2.
            GameKit.Set(hurt.AddComponent<HurtCollider>(), "damage", 2);
            HostLoop.Run(2);
            Assert.Equal(2, jCharInterface.instance.myHP);
        }

        [Fact]
        public void With_a_leaf_the_killing_hit_revives_the_hero_with_full_hp_and_uses_up_the_leaf()
        {
            GameKit.Reset();
            StartRun(PowerUpType.LEAF);
            // The leaf is switched on for 1000 so it is still active when the hero dies.
            jPowerUpManager.instance.SetPowerUp(PowerUpType.LEAF, true, 1000f);

            // A 10-damage hit kills. Twelve seconds later the hero is alive again at full HP,
            // running, with no leaf left.
            Enemy(10);
            HostLoop.Run(2);
            Assert.True(jCharInterface.instance.dead);
            HostLoop.RunSeconds(12f);

            Assert.False(jCharInterface.instance.dead);
            Assert.Equal(jCharInterface.instance.maxHP, jCharInterface.instance.myHP);
            Assert.Equal(jBaseMovement.eMovementMode.RUN, jCharInterface.instance.movement.movementMode);
            Assert.Equal(0, jPowerUpManager.instance.CheckPowerUps(PowerUpType.LEAF));
        }
    }
}
