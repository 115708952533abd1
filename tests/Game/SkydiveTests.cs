using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    public class SkydiveTests
    {
        const int NEXT_WORLD_LAYER = 9;

        /// <summary>
        /// The run in world 1, with the marker of the way into world 2 below the dragons.
        /// </summary>
        static LoadNextWorld StartWorld1(float markerY)
        {
            LoadNextWorld marker = null;
            LevelSegmentTests.LoadRun(() =>
            {
                marker = GameKit.Add<LoadNextWorld>("Next World Lava Truck");
                marker.tag = "NextWorld";
                marker.gameObject.layer = NEXT_WORLD_LAYER;
                marker.transform.position = new Vector3(0f, markerY, 0f);
                BoxCollider box = marker.gameObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(20000f, 10f, 20000f);
                jLevelManager levels = Object.FindObjectOfType<jLevelManager>();
                levels.NextWorldObjs = new[] { marker.transform };
                GameKit.Set(Object.FindObjectOfType<jBaseMovement>(), "loadNextWorldLayer", (LayerMask)(1 << NEXT_WORLD_LAYER));
            }, new[] { LevelSegmentTests.Dragon("Dragon1-1", "Dragon1-1 A") }, new[] { LevelSegmentTests.Dragon("Dragon2-1", "Dragon1-1 B") });
            jCharInterface.instance.StartCoroutine(LanteRia.Singleton<LoadingManager>.instance.LoadToWorld(2, false));
            HostLoop.Run(5);
            return marker;
        }

        /// <summary>The end of a head fight: locked on the head, then the jump-off into the dive.</summary>
        static void JumpOffTheHead()
        {
            GameObject head = new GameObject("Dragon Head");
            head.transform.position = jCharInterface.instance.transform.position;
            jCharInterface.instance.movement.SetHeadTarget(head);
            jCharInterface.instance.movement.LockMeToHead();
            HostLoop.Run(2);
            // DragonHeadSequence.DoJumpOff
            jCharInterface.instance._rigidbody.isKinematic = false;
            jCharInterface.instance._transform.parent = null;
            jSpawnMangager.m_instance.StartSkyDive();
        }

        // G7
        [Fact]
        public void The_skydive_from_a_dead_dragon_falls_into_the_next_world_which_loads_its_dragons()
        {
            GameKit.Reset();
            var err = new System.IO.StringWriter(); System.Console.SetError(err);
            StartWorld1(-2500f);
            JumpOffTheHead();
            GameKit.Player.HostHold("Jump", true);
            for (int i = 0; i < 15; i++) { HostLoop.RunSeconds(2f); System.IO.File.WriteAllText("/tmp/g7.log", err.ToString()); err.WriteLine("S " + jCharInterface.instance.transform.position + " v " + jCharInterface.instance._rigidbody.velocity + " " + jCharInterface.instance.movement.movementMode + " " + jCharInterface.instance.movement.diveState + " hold " + jCharInterface.instance.movement.skydiveHoldingJump + " dist " + jCharInterface.instance.movement.distanceToNextWorld + " world " + LanteRia.Singleton<LoadingManager>.instance.currentWorld + " " + LoadingManager.LOADING); }
            System.IO.File.WriteAllText("/tmp/g7.log", err.ToString());
            Assert.Equal(2, LanteRia.Singleton<LoadingManager>.instance.currentWorld);
        }
    }
}
