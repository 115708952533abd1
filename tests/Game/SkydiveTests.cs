/*
 * Checks the skydive between worlds: the fall from a dead world-1 dragon into the trigger that
 * loads world 2, a direct warp there, and the skydive camera's opening and handover. StartWorld1
 * builds a world-1 run through LevelSegmentTests.LoadRun and places a flat trigger marker at the
 * given height. The marker is wired to the level manager and to the movement's layer mask, and the
 * loading manager's world-2 load is started. The two world tests then drive the player off the
 * dragon's head or call WarpToWorld, and check the loaded scenes, managers and dive state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    public class SkydiveTests : GameTest
    {
        /// <summary>
        /// Layer 9 is both the marker's layer and the single bit (1 &lt;&lt; 9 = 512) in the
        /// movement's loadNextWorldLayer mask, so the two stay in step.
        /// </summary>
        const int NEXT_WORLD_LAYER = 9;

        /// <summary>
        /// The run in world 1, with the marker of the way into world 2 below the dragons.
        /// </summary>
        internal static LoadNextWorld StartWorld1(float markerY, params GameObject[] world1)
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
                // The box is 20000 wide and deep but only 10 tall, so a diver anywhere above it
                // crosses it on reaching markerY.
                box.size = new Vector3(20000f, 10f, 20000f);
                jLevelManager levels = Object.FindObjectOfType<jLevelManager>();
                levels.NextWorldObjs = new[] { marker.transform };
                GameKit.Set(Object.FindObjectOfType<jBaseMovement>(), "loadNextWorldLayer", (LayerMask)(1 << NEXT_WORLD_LAYER));
            }, world1, new[] { LevelSegmentTests.Dragon("Dragon2-1", "Dragon1-1 B") });
            // The world-2 load coroutine runs on the player's object; five frames and
            // FightKit.Ready follow before the marker is returned.
            jCharInterface.instance.StartCoroutine(LanteRia.Singleton<LoadingManager>.instance.LoadToWorld(2, false));
            HostLoop.Run(5);
            FightKit.Ready();
            return marker;
        }

        // G7
        [Fact]
        public void The_skydive_from_a_dead_dragon_falls_into_the_next_world_which_loads_its_dragons()
        {
            GameKit.Reset();
            LoadNextWorld marker = StartWorld1(-1500f, LevelSegmentTests.Dragon("Dragon1-1", "Dragon1-1 A"));
            LevelSegmentTests.JumpOffTheHead();
            // With Jump held through the fall, the diver is DIVING and skydiveHoldingJump is set.
            GameKit.Player.HostHold("Jump", true);
            HostLoop.RunSeconds(4f);
            jBaseMovement diver = jCharInterface.instance.movement;
            Assert.Equal(jBaseMovement.eDiveState.DIVING, diver.diveState);
            Assert.True(diver.skydiveHoldingJump);

            // Twenty more seconds reach the marker at -1500: it is switched off, build index 3
            // replaces 2, and the spawn manager lists Dragon2-1.
            HostLoop.RunSeconds(20f);
            Assert.False(marker.gameObject.activeSelf);
            Assert.Equal(2, LanteRia.Singleton<LoadingManager>.instance.currentWorld);
            Assert.Equal(2, jLevelManager.m_Instance.nWorld);
            Assert.False(SceneManager.GetSceneByBuildIndex(2).isLoaded);
            Assert.True(SceneManager.GetSceneByBuildIndex(3).isLoaded);
            Assert.Equal("World-2", jSpawnMangager.m_instance.LevelName);
            Assert.Equal("Dragon2-1", jSpawnMangager.m_instance.DragonsInLevel[0].name);
            Assert.Equal(jBaseMovement.eMovementMode.DIVE, diver.movementMode);
            Assert.False(diver.preventSkydiveInput);
            Assert.False(LoadingManager.LOADING);
            // World 1's faded ground is gone; world 2's ground and sky stay, and world 3's ground is preloaded.
            SkyManager sky = LanteRia.Singleton<SkyManager>.instance;
            Assert.Equal(new[] { 0, 1, 1 }, System.Array.ConvertAll(sky.skyArray[..3], s => s.groundParent.childCount));
            Assert.DoesNotContain(null, (Texture2D[])FightKit.Get(sky, "currentSkyTextures"));
        }

        [Fact]
        public void A_warp_puts_the_diver_at_the_top_of_the_world_it_loads()
        {
            GameKit.Reset();
            StartWorld1(-1500f, LevelSegmentTests.Dragon("Dragon1-1", "Dragon1-1 A"));
            LevelSegmentTests.JumpOffTheHead();
            HostLoop.RunSeconds(3f);

            // Warping sets LOADING at once, and the loop waits at most 500 frames for isLoading to
            // clear, so a stuck load fails the asserts instead of hanging.
            jLevelManager.m_Instance.WarpToWorld(2);
            Assert.True(LoadingManager.LOADING);
            for (int i = 0; i < 500 && jLevelManager.m_Instance.isLoading; i++)
            {
                HostLoop.Run(1);
            }
            // Heights[1], the top of world 2, lies 1200 below the marker of the way into it.
            Transform hero = jCharInterface.instance.transform;
            // The marker at -1500 minus 1200 gives -2700, compared to zero decimal places.
            Assert.Equal(-2700f, hero.position.y, 0);
            Assert.False(jCharInterface.instance._rigidbody.isKinematic);
            Assert.Equal(2, LanteRia.Singleton<LoadingManager>.instance.currentWorld);
            Assert.Equal(2, jLevelManager.m_Instance.nWorld);
            Assert.True(SceneManager.GetSceneByBuildIndex(3).isLoaded);
            Assert.False(SceneManager.GetSceneByBuildIndex(2).isLoaded);
            Assert.Equal(jBaseMovement.eMovementMode.DIVE, jCharInterface.instance.movement.movementMode);
            Assert.Equal(jBaseMovement.eDiveState.DIVING, jCharInterface.instance.movement.diveState);
            Assert.False(LoadingManager.LOADING);
        }

        [Fact]
        public void The_skydive_camera_opens_from_179_to_90_degrees_then_hands_over_to_the_run_camera_and_turns_off()
        {
            GameKit.Reset();
            LevelSegmentTests.LoadRun();
            // A free camera carries TempSDCam, which is handed the run camera manager before the
            // intro.
            Camera sd = new GameObject("SD Cam").AddComponent<Camera>();
            TempSDCam sdCam = sd.gameObject.AddComponent<TempSDCam>();
            sdCam.SetRunCam(CameraManager.instance);
            HostLoop.Run(1);

            sdCam.CamIntro();
            HostLoop.Run(1);
            // One frame into the intro the field of view is past 170, and four seconds later it is
            // 90 within two decimals.
            Assert.True(sd.fieldOfView > 170f);
            HostLoop.RunSeconds(4f);
            Assert.Equal(90f, sd.fieldOfView, 2);

            Camera run = CameraManager.instance.GetComponent<Camera>();
            // The run camera is set to 60 so the handover can be seen copying its field of view.
            run.fieldOfView = 60f;
            sdCam.StartCoroutine(sdCam.EndSD());
            HostLoop.RunSeconds(6.5f);
            // Matched to the run camera; its own follow then moved it one step (2%) toward the hero.
            Vector3 hero = jCharInterface.instance.transform.position;
            // The allowed gap is 2.1% of the hero-to-run-camera distance; a hero 1000 away, for
            // example, allows 21 units.
            Assert.True(Vector3.Distance(sd.transform.position, run.transform.position) <= Vector3.Distance(hero, run.transform.position) * 0.021f);
            Assert.Equal(60f, sd.fieldOfView);
            Assert.False(sd.enabled);
            Assert.False(sdCam.enabled);
        }
    }
}
