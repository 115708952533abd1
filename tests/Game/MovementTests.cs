/*
 * Play tests of the hero's movement on the running dragon. Each test calls GameKit.Reset, lands
 * the hero with LevelSegmentTests.LandOnDragon1_1, then drives player 0's Rewired input and steps
 * the host loop by frames or seconds before checking run state, position, parenting, colliders and
 * time scale. GameTest's Dispose also fails a test if the host loop recorded an exception while it
 * ran.
 */
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class MovementTests : GameTest
    {
        // G8
        [Fact]
        public void Stan_jumps_off_the_running_dragon_while_Jump_is_held_and_lands_back_on_it()
        {
            // Reset must come first: it clears the host loop and statics and gives the test an
            // empty working folder, so nothing from an earlier test carries over.
            GameKit.Reset();
            LevelSegmentTests.LandOnDragon1_1();
            jBaseMovement stan = jCharInterface.instance.movement;
            // The landing spot is the reference for later checks: more than 40 above it mid-jump,
            // back at its height to one decimal place after, and more than 100 ahead.
            Vector3 start = stan.transform.position;
            Assert.Equal(jBaseMovement.eRunState.ONDRAGON, stan.runState);

            // HostHold keeps Jump down across frames, unlike GameKit.Press, which presses for one
            // frame only.
            GameKit.Player.HostHold("Jump", true);
            HostLoop.Run(10);
            Assert.Equal(jBaseMovement.eRunState.JUMPINGOFF, stan.runState);
            GameKit.Player.HostHold("Jump", false);
            HostLoop.Run(20);
            Assert.Equal(jBaseMovement.eRunState.INAIR, stan.runState);
            Assert.True(stan.transform.position.y > start.y + 40f);

            // Two seconds is the time the test allows for the fall back onto the still-running
            // dragon.
            HostLoop.RunSeconds(2f);
            Assert.Equal(jBaseMovement.eRunState.ONDRAGON, stan.runState);
            Assert.Equal(start.y, stan.transform.position.y, 1);
            Assert.True(stan.transform.position.x > start.x + 100f);
            Assert.Equal(jBaseMovement.eMovementMode.RUN, stan.movementMode);
        }

        /// <summary>
        /// Runs once with the default hero and once with syd true, which LandOnDragon1_1 receives.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void A_jump_off_an_uphill_bone_tilts_back_half_the_gap_to_upright(bool syd)
        {
            GameKit.Reset();
            LevelSegmentTests.LandOnDragon1_1(syd);
            jBaseMovement hero = jCharInterface.instance.movement;
            // The hero runs into a bone of the dragon's back that rises at 60 degrees.
            JAnimBone bone = GameKit.Add<JAnimBone>("Spine_6");
            // The trigger collider is what the message below passes to the hero's bone collider.
            bone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            bone.StartWorldRot = Quaternion.Euler(0f, 0f, 60f);
            // SendMessage delivers the trigger call by hand, as the engine's physics would.
            hero.BoneCollider.SendMessage("OnTriggerEnter", bone.GetComponent<Collider>());
            HostLoop.Run(2);

            GameKit.Player.HostHold("Jump", true);
            HostLoop.Run(4);
            Assert.Equal(jBaseMovement.eRunState.JUMPINGOFF, hero.runState);
            // With the bone at 60 degrees, the hero's rotation bone is expected at 45 degrees to
            // two decimal places after four frames of Jump.
            Assert.Equal(45f, hero.rotationBoneTrans.eulerAngles.z, 2);
            Assert.True(hero.GetComponent<Rigidbody>().velocity.x > 0f);
        }

        [Fact]
        public void With_mind_control_Stan_rides_the_bull_he_lands_on_and_Jump_leaps_off_it()
        {
            GameKit.Reset();
            LevelSegmentTests.LandOnDragon1_1();
            jBaseMovement stan = jCharInterface.instance.movement;
            // The riding poses, one per frame of the bull's clips.
            GameKit.Set(stan, "bullRideFastOffsets", new[] { new Vector3(3f, 8.5f, 0f), new Vector3(3f, 9f, 0f) });
            GameKit.Set(stan, "bullRideSlowOffsets", new[] { new Vector3(3f, 8.5f, 0f), new Vector3(3f, 9f, 0f) });
            GameKit.Set(stan, "bullRideFastRotations", new[] { 0f, 2f });
            GameKit.Set(stan, "bullRideSlowRotations", new[] { 0f, 2f });
            GameObject bullObject = new GameObject("Bull");
            // The object stays inactive while its components are added and wired, so their Awake
            // runs only when SetActive(true) turns it on, after everything is in place.
            bullObject.SetActive(false);
            // The bull starts 60 ahead of Stan and 20 below him.
            bullObject.transform.position = stan.transform.position + new Vector3(60f, -20f, 0f);
            bullObject.AddComponent<tk2dAnimatedSprite>();
            bullObject.AddComponent<MeshRenderer>();
            bullObject.AddComponent<Rigidbody>();
            FightKit.Wire(bullObject.AddComponent<jSpawnableItem>());
            FightKit.Wire(bullObject.AddComponent<jEnemy>());
            FightKit.Wire(bullObject.AddComponent<jEnemyWalker>());
            FightKit.Wire(GameKit.Add<jEnemySmashBox>("SmashBox", bullObject.transform));
            jBullShitter bull = FightKit.Wire(bullObject.AddComponent<jBullShitter>());
            bullObject.SetActive(true);
            HostLoop.Run(2);

            // Without mind control a bull can't be ridden.
            bullObject.SendMessage("OnTriggerEnter", stan.DiveBox);
            // This first trigger comes before the power-up, so bullRef must stay null.
            Assert.Null(stan.bullRef);

            LanteRia.Singleton<jPowerUpManager>.instance.PickupPowerup(PowerUpType.MIND_CONTROL);
            HostLoop.Run(2);
            // Stan comes down onto the bull's back (the engine's trigger message).
            bullObject.SendMessage("OnTriggerEnter", stan.DiveBox);
            HostLoop.Run(10);
            // A ride shows in three places: Stan's bullRef, his transform parent, and the bull's
            // currentlyRiding flag.
            Assert.Same(bull, stan.bullRef);
            Assert.Same(bull.transform, stan.transform.parent);
            Assert.True(bull.currentlyRiding);
            Assert.Equal(jBaseMovement.eRunState.ONPLATFORM, stan.runState);

            GameKit.Player.HostHold("Jump", true);
            // Two frames of Jump are enough to clear all three and launch him upward faster than
            // 100.
            HostLoop.Run(2);
            Assert.Null(stan.bullRef);
            Assert.Null(stan.transform.parent);
            Assert.False(bull.currentlyRiding);
            Assert.True(stan.GetComponent<Rigidbody>().velocity.y > 100f);
        }

        [Fact]
        public void Holding_Anchor_through_a_long_fall_charges_a_down_smash_that_strikes_on_landing()
        {
            GameKit.Reset();
            LevelSegmentTests.LandOnDragon1_1();
            jBaseMovement stan = jCharInterface.instance.movement;
            // The scene's hit pause: down to a tenth of the speed in 0.1 s, held 0.2 s, back in 0.1 s.
            GameKit.Set(stan, "downSmashHitPauseSmash", new jBaseMovement.HitPauseVals { slowTime = 0.1f, timeScale = 0.1f, pauseTime = 0.2f, speedTime = 0.1f });
            // FightKit.Get reads the non-public collider so the test can watch when the smash is
            // enabled.
            Collider smash = (Collider)FightKit.Get(stan, "downSmashCollider");

            GameKit.Player.HostHold("Jump", true);
            HostLoop.Run(5);
            GameKit.Player.HostHold("Jump", false);
            // The dragon dives 500 below him as he leaps: a fall long enough to charge the smash.
            foreach (var stage in jSpawnMangager.m_instance.ActiveStage)
            {
                // Each active stage's body moves down by 500, so the leap ends in a long fall.
                stage.Body.transform.position += Vector3.down * 500f;
            }
            GameKit.Player.HostHold("Anchor", true);
            HostLoop.RunSeconds(2.5f);
            // After 2 s of falling with the anchor held the smash fires; input waits for the landing.
            Assert.Equal(jBaseMovement.eRunState.INAIR, stan.runState);
            Assert.True(stan.doingDownSmash);
            Assert.False(smash.enabled);

            HostLoop.RunSeconds(0.8f);
            Assert.Equal(jBaseMovement.eRunState.ONDRAGON, stan.runState);
            Assert.True(smash.enabled);
            // The time scale and the physics step are both checked while the hit pause holds.
            Assert.Equal(0.1f, Time.timeScale, 3);
            Assert.Equal(0.002f, Time.fixedDeltaTime, 4);

            // The hit pause set above spans 0.1 + 0.2 + 0.1 = 0.4 s, well inside this further
            // second.
            HostLoop.RunSeconds(1f);
            Assert.False(smash.enabled);
            Assert.False(stan.doingDownSmash);
            Assert.False(stan.doingDownSmashHitPause);
            Assert.Equal(1f, Time.timeScale);
            // Pausing must be allowed again once the smash ends.
            Assert.Equal(jUIControl.PauseMode.PauseEnabled, jUIControl.m_Instance.pauseMode);
            Assert.Equal(jBaseMovement.eMovementMode.RUN, stan.movementMode);
        }

        [Fact]
        public void Syd_s_dash_with_bread_wears_the_kill_aura_and_landing_puts_it_and_its_smash_box_off()
        {
            GameKit.Reset();
            LevelSegmentTests.LandOnDragon1_1(true);
            // The cast holds because LandOnDragon1_1 was given true.
            AuraScript aura = ((jSydneyMovement)jCharInterface.instance.movement).KillAura;
            Collider smashBox = (Collider)FightKit.Get(aura, "charSmashBoxCollider");
            LanteRia.Singleton<jPowerUpManager>.instance.PickupPowerup(PowerUpType.BREAD_LIGHT);
            HostLoop.Run(2);

            GameKit.Player.HostHold("Jump", true);
            HostLoop.Run(5);
            // Special A is pressed mid-jump, while Jump is still held, and two frames are run
            // after it.
            GameKit.Press("Special A", 2);
            Assert.True(aura.auraOn);
            Assert.True(smashBox.enabled);

            GameKit.Player.HostHold("Jump", false);
            // Three seconds after releasing Jump the hero is back on the dragon, and the smash box
            // must have turned off with the landing.
            HostLoop.RunSeconds(3f);
            Assert.Equal(jBaseMovement.eRunState.ONDRAGON, jCharInterface.instance.movement.runState);
            Assert.False(smashBox.enabled);
        }
    }
}
