/*
 * Tests the world 1 dragon head fight from its start to a kill or a pacifist end. Head builds the
 * head switched off and wires it. Fight sets how much each stab deals, starts the sequence and
 * locks the hero on. StartFight runs both inside the main loader scene that
 * LevelSegmentTests.LoadRun builds. The three tests reset first, then drive player 0's presses and
 * the host loop's clock and check health, counters, the tooth, the hero's movement mode and the
 * camera. The GameTest base fails a test if any script threw meanwhile.
 */
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class HeadFightTests : GameTest
    {
        // A world 1 dragon's head as its HEAD segment holds it.
        internal static World1DragonHeadSequence Head(Transform parent = null)
        {
            // Built switched off, as a level piece is, so that it wakes filled.
            GameObject head = GameKit.Child("Dragon Head", parent);
            head.SetActive(false);
            DragonHead dragonHead = FightKit.Wire(head.AddComponent<DragonHead>(), leaveEmpty: new[] { "CrackedHead", "MyArm" });
            // The eye, eye white and tooth get their renderers while the head is still off, so
            // they are there when it wakes.
            dragonHead.Eye.AddComponent<MeshRenderer>();
            dragonHead.EyeWhite.AddComponent<MeshRenderer>();
            dragonHead.Tooth.gameObject.AddComponent<MeshRenderer>();
            dragonHead.Tooth.gameObject.AddComponent<tk2dSprite>();
            World1DragonHeadSequence seq = head.AddComponent<World1DragonHeadSequence>();
            // matController is set by reflection before the sequence is wired.
            GameKit.Set(seq, "matController", FightKit.Wire(head.AddComponent<DeadHeadMatController>()));
            FightKit.Wire(seq);
            seq.data = FightKit.Wire(ScriptableObject.CreateInstance<DragonHeadSequenceData>());
            seq.data.killParticles = HostLoop.CreatePrefab("Kill Particles");
            seq.data.killParticles.AddComponent<ParticleSystem>();
            // Switching on last runs Awake and OnEnable of every component here with all fields
            // already set.
            head.SetActive(true);
            return seq;
        }

        // The fight started as jBuilderSegement starts it, with the hero locked onto the head as his
        // movement does on landing. Each stab deals `stab` percent of the dragon's health.
        internal static void Fight(World1DragonHeadSequence seq, float stab)
        {
            // A curve with a single key gives the same value at every time, so every stab deals
            // stab percent; with 60, one stab leaves 1 - 0.6 = 0.4 health.
            jCharInterface.instance.HeadSequenceDamageDealt = new AnimationCurve(new Keyframe(0f, stab));
            seq.StartHeadSequence();
            // Two frames let the sequence start before the hero locks on; five more let the lock
            // settle.
            HostLoop.Run(2);
            jCharInterface.instance.movement.LockMeToHead();
            HostLoop.Run(5);
        }

        // The head in the main loader scene.
        static World1DragonHeadSequence StartFight(float stab)
        {
            World1DragonHeadSequence seq = null;
            // seq is set only when LoadRun's scene builder runs the lambda, so it is filled once
            // LoadRun returns.
            LevelSegmentTests.LoadRun(() => seq = Head());
            FightKit.Ready();
            Fight(seq, stab);
            return seq;
        }

        // G10
        [Fact]
        public void Stabs_kill_the_dragon_give_its_tooth_and_the_hero_jumps_off_into_the_skydive()
        {
            GameKit.Reset();
            World1DragonHeadSequence seq = StartFight(60f);

            // One Jump stab at 60 percent takes health from 1 to 0.4, the value asserted within
            // three decimals.
            GameKit.Press("Jump", 10);
            Assert.Equal(0.4f, seq.DragonHealth, 3);
            // After Anchor and 20 seconds of game time, the asserts below expect the kill and the
            // jump into the dive.
            GameKit.Press("Anchor", 10);
            HostLoop.RunSeconds(20f);

            // The kill is counted in the power-up tooth table, on the hero and in the save, and
            // clears the pacifist flag.
            Assert.Equal(1, LanteRia.Singleton<jPowerUpManager>.instance.DragonTeeth[jPowerUpManager.DragonToothType.WORLD_1_1]);
            Assert.Equal(1, jCharInterface.instance.dragsKilled);
            Assert.Equal(1, SavedGameManager.instance.GetDragonKillsStan());
            Assert.False(jCharInterface.instance.pacifist);
            Assert.Equal(jBaseMovement.eMovementMode.DIVE, jCharInterface.instance.movement.movementMode);
            Assert.Equal(CameraState.SKYDIVE, CameraManager.instance.cameraState);
            // A null parent means the hero is no longer carried by the head.
            Assert.Null(jCharInterface.instance.transform.parent);
        }

        [Fact]
        public void The_kill_slows_time_for_the_data_s_slow_down_time()
        {
            GameKit.Reset();
            World1DragonHeadSequence seq = StartFight(100f);

            // HostPress runs no frame itself, so the loop below steps one frame at a time; at 100
            // percent one stab takes health from 1 to 0.
            GameKit.Player.HostPress("Jump");
            while (seq.DragonHealth > 0f)
            {
                HostLoop.Step();
            }
            // Three more frames let the slow-down start, which the next assert requires.
            HostLoop.Run(3);
            Assert.True(Time.timeScale < 1f);
            float slowed = 0f;
            // Adds each frame's deltaTime while timeScale is below 1; with a SlowDownTime of 0.5,
            // slowed must fall between 0.4 and 0.6.
            while (Time.timeScale < 1f)
            {
                HostLoop.Step();
                slowed += Time.deltaTime;
            }

            Assert.InRange(slowed, seq.data.SlowDownTime - 0.1f, seq.data.SlowDownTime + 0.1f);
        }

        [Fact]
        public void Out_of_time_without_a_stab_counts_a_pacifist_dragon_and_the_shake_throws_the_hero_off()
        {
            GameKit.Reset();
            World1DragonHeadSequence seq = StartFight(60f);

            // No press is made: the sequence's full time runs out, with six seconds more for its
            // ending.
            HostLoop.RunSeconds(seq.data.HeadSequenceTime + 6f);
            Assert.Equal(1, jCharInterface.instance.dragsPacifisted);
            Assert.Equal(jBaseMovement.eMovementMode.BOSS, jCharInterface.instance.movement.movementMode);

            // The out-of-time wiggle throws the head up, and the hero with it.
            seq.transform.position += Vector3.up * 5f;
            HostLoop.Run(5);

            // Health is still the full 1, no tooth is given and no kill counted.
            Assert.Equal(1f, seq.DragonHealth);
            Assert.Equal(0, jCharInterface.instance.dragsKilled);
            Assert.False(LanteRia.Singleton<jPowerUpManager>.instance.DragonTeeth.ContainsKey(jPowerUpManager.DragonToothType.WORLD_1_1));
            Assert.Equal(jBaseMovement.eMovementMode.DIVE, jCharInterface.instance.movement.movementMode);
        }
    }
}
