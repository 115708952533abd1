using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class MovementTests
    {
        // G8
        [Fact]
        public void Stan_jumps_off_the_running_dragon_while_Jump_is_held_and_lands_back_on_it()
        {
            GameKit.Reset();
            LevelSegmentTests.LandOnDragon1_1();
            jBaseMovement stan = jCharInterface.instance.movement;
            Vector3 start = stan.transform.position;
            Assert.Equal(jBaseMovement.eRunState.ONDRAGON, stan.runState);

            GameKit.Player.HostHold("Jump", true);
            HostLoop.Run(10);
            Assert.Equal(jBaseMovement.eRunState.JUMPINGOFF, stan.runState);
            GameKit.Player.HostHold("Jump", false);
            HostLoop.Run(20);
            Assert.Equal(jBaseMovement.eRunState.INAIR, stan.runState);
            Assert.True(stan.transform.position.y > start.y + 40f);

            HostLoop.RunSeconds(2f);
            Assert.Equal(jBaseMovement.eRunState.ONDRAGON, stan.runState);
            Assert.Equal(start.y, stan.transform.position.y, 1);
            Assert.True(stan.transform.position.x > start.x + 100f);
            Assert.Equal(jBaseMovement.eMovementMode.RUN, stan.movementMode);
        }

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
            bone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            bone.StartWorldRot = Quaternion.Euler(0f, 0f, 60f);
            hero.BoneCollider.SendMessage("OnTriggerEnter", bone.GetComponent<Collider>());
            HostLoop.Run(2);

            GameKit.Player.HostHold("Jump", true);
            HostLoop.Run(4);
            Assert.Equal(jBaseMovement.eRunState.JUMPINGOFF, hero.runState);
            Assert.Equal(45f, hero.rotationBoneTrans.eulerAngles.z, 2);
            Assert.True(hero.GetComponent<Rigidbody>().velocity.x > 0f);
        }
    }
}
