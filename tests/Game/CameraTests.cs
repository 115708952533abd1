/*
 * Builds scene set pieces and uses them to test how CameraManager reacts to zones, events,
 * landing, bloom and distance zoom. SetPieceKit builds loose scene objects: a loading manager, a
 * player with its scripts off, the HUD, the music rig, a camera and trigger boxes. Each test calls
 * GameKit.Reset, builds its objects inside a GameKit.LoadScene builder and keeps them through
 * captured locals. It then moves the player or calls the camera directly and advances HostLoop by
 * frames or seconds. Finally it asserts the camera's state, zoom, offset, position or bloom.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Scene pieces the music, camera, background and special-section tests share; call them inside
    /// a GameKit.LoadScene builder.
    /// </summary>
    internal static class SetPieceKit
    {
        /// <summary>
        /// Sets the world the loading manager reports. It gives the manager its menu and endings
        /// audio sources as children of its own object.
        /// </summary>
        public static LoadingManager Loading(int world)
        {
            LoadingManager loading = GameKit.Add<LoadingManager>("LoadingManager");
            loading.currentWorld = world;
            loading.mainMenuAudioSource = GameKit.Add<AudioSource>("Menu Audio", loading.transform);
            loading.endingsAudioSource = GameKit.Add<AudioSource>("Endings Audio", loading.transform);
            return loading;
        }

        /// <summary>
        /// The player as its prefab holds it (collider, rigidbody, Syd's movement), its scripts
        /// switched off so it only stands where the test puts it.
        /// </summary>
        public static jCharInterface Player(Vector3 position)
        {
            GameObject go = new GameObject("Player");
            go.tag = "Player";
            go.transform.position = position;
            // The box is 10 units wide, so at the origin it spans -5 to 5 on each axis and
            // overlaps any trigger the test moves the player into.
            go.AddComponent<BoxCollider>().size = Vector3.one * 10f;
            Rigidbody body = go.AddComponent<Rigidbody>();
            // Kinematic with no gravity, so the physics step leaves the player exactly where the
            // test puts it.
            body.isKinematic = true;
            body.useGravity = false;
            go.AddComponent<SortingGroup>();
            go.AddComponent<tk2dAnimatedSprite>();
            jCharInterface player = go.AddComponent<jCharInterface>();
            player.editorTrailRenderer = GameKit.Add<TrailRenderer>("Trail", go.transform);
            // Each named field gets its own child SpriteRenderer. The fields are filled through
            // GameKit.Set rather than by direct assignment.
            foreach (string field in new[] { "whiteOverlayWorld", "deathBubbleSpriteRend", "deathRingFront", "deathRingBack" })
            {
                GameKit.Set(player, field, GameKit.Add<SpriteRenderer>(field, go.transform));
            }
            GameKit.Set(player, "ScrapAudio", GameKit.Add<AudioSource>("Scrape Audio", go.transform));
            player.runPuffsControl = GameKit.Add<RunPuffsPlayer>("Run Puffs", go.transform);
            jSydneyMovement movement = go.AddComponent<jSydneyMovement>();
            // The trail field takes a PlayerTrail on a second child TrailRenderer, separate from
            // the editor trail above.
            GameKit.Set(movement, "Trail", GameKit.Add<TrailRenderer>("Trail", go.transform).gameObject.AddComponent<PlayerTrail>());
            GameKit.Set(movement, "downSmashCollider", GameKit.Add<BoxCollider>("Smash", go.transform));
            foreach (string field in new[] { "downSmashChargeParticles", "downSmashBurstParticles", "downSmashLandParticles" })
            {
                GameKit.Set(movement, field, GameKit.Add<ParticleSystem>(field, go.transform));
            }
            // The scripts are switched off only after every reference they hold has been filled
            // in.
            player.enabled = false;
            movement.enabled = false;
            return player;
        }

        /// <summary>
        /// The in-run UI as the scene holds it, its HUD pieces blank and its scripts switched off.
        /// </summary>
        public static jUIControl UI()
        {
            // Each HUD animator also gets a tk2dSprite on the same object, so the sprite and its
            // animator sit together.
            jUIControl ui = GameKit.Add<jUIControl>("UI");
            ui.HUD = new jUIControl.UI_HUD();
            ui.HUD.alt2dAnim = GameKit.Add<tk2dSpriteAnimator>("Alt", ui.transform);
            ui.HUD.alt2dAnim.gameObject.AddComponent<tk2dSprite>();
            ui.HUD.dragon2dAnim = GameKit.Add<tk2dSpriteAnimator>("Dragon HP", ui.transform);
            ui.HUD.dragon2dAnim.gameObject.AddComponent<tk2dSprite>();
            ui.HUD.heartAnimator = GameKit.Add<tk2dSpriteAnimator>("Heart", ui.transform);
            ui.HUD.heartAnimator.gameObject.AddComponent<tk2dSprite>();
            ui.HUD.heartStandaloneSprite = GameKit.Add<tk2dSprite>("Heart Standalone", ui.transform);
            ui.HUD.HurtTween = GameKit.Add<TweenAlpha>("Hurt", ui.transform);
            ui.enabled = false;
            return ui;
        }

        /// <summary>
        /// The twelve AudioSource fields of jMusic that Music fills, each with a child source named
        /// after the field.
        /// </summary>
        static readonly string[] SOURCES =
        {
            "headBGMSource", "chipBGMSource", "chipHeadBGMSource", "pauseBGMSource", "miscOneShotsSource",
            "specialBGMSource", "specialSFXSource", "comboNotesSource", "menuAudioSource", "fabEggBGMSource",
            "powerupSource", "downSmashSource",
        };

        /// <summary>
        /// The music object of the main loader scene: its sources, the mixer and its snapshots.
        /// </summary>
        public static jMusic Music(AudioMixer mixer, SoundSettings sound)
        {
            GameObject go = new GameObject("Music");
            // The plain AudioSource is added to the music object itself, before jMusic.
            go.AddComponent<AudioSource>();
            jMusic music = go.AddComponent<jMusic>();
            music.sound = sound;
            GameKit.Set(music, "mixer", mixer);
            foreach (string field in SOURCES)
            {
                GameKit.Set(music, field, GameKit.Add<AudioSource>(field, go.transform));
            }
            // The two array fields each get a one-element array.
            GameKit.Set(music, "skydiveSources", new[] { GameKit.Add<AudioSource>("Skydive", go.transform) });
            GameKit.Set(music, "dragonGrowlSources", new[] { GameKit.Add<AudioSource>("Growl", go.transform) });
            foreach (string field in new[] { "neutralSnapshot", "pocketSectionSnapshot", "blackAndWhiteSnapshot", "chomboSnapshot" })
            {
                // The snapshots are made in code, named after their fields and tied to the mixer
                // passed in.
                GameKit.Set(music, field, new AudioMixerSnapshot { name = field, audioMixer = mixer });
            }
            return music;
        }

        public static CameraManager Camera(Vector3 position)
        {
            GameObject go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = position;
            go.AddComponent<Camera>();
            // Bloom is added so the tests can read its enabled flag and intensity as the camera
            // drives them.
            go.AddComponent<Bloom>();
            CameraManager cam = go.AddComponent<CameraManager>();
            cam.speedLinesSprite = GameKit.Add<tk2dAnimatedSprite>("Speed Lines", go.transform);
            return cam;
        }

        /// <summary>
        /// A trigger cube of edge size centred on position. With size 100 at x 500 it spans 450 to
        /// 550.
        /// </summary>
        public static BoxCollider Trigger(string name, Vector3 position, float size)
        {
            BoxCollider box = GameKit.Add<BoxCollider>(name);
            box.transform.position = position;
            box.size = Vector3.one * size;
            box.isTrigger = true;
            return box;
        }
    }

    public class CameraTests : GameTest
    {
        // G22
        [Fact]
        public void A_camera_event_trigger_zooms_and_locks_the_camera_while_the_player_is_inside()
        {
            GameKit.Reset();
            jCharInterface player = null;
            CameraManager cam = null;
            GameKit.LoadScene(() =>
            {
                SetPieceKit.Loading(1);
                player = SetPieceKit.Player(Vector3.zero);
                cam = SetPieceKit.Camera(new Vector3(0f, 0f, -100f));
                // The zone covers x 450 to 550, so the player is inside at 500 and well outside at
                // 800.
                CameraEventTrigger trigger = SetPieceKit.Trigger("Roof Zone", new Vector3(500f, 0f, 0f), 100f).gameObject.AddComponent<CameraEventTrigger>();
                trigger.camEventName = "ROOF";
                // The event asks for a zoom of 30 and an x offset of 12. The camera stores the
                // zoom negated, as -30.
                GameKit.Set(trigger, "camEvent", new CameraEvent(30f, 12f, true, false, 520f, 0f));
            });

            player.transform.position = new Vector3(500f, 0f, 0f);
            // Three frames let the overlap register and the trigger add the ROOF event.
            HostLoop.Run(3);
            Assert.True(cam.CameraEventExists("ROOF"));
            Assert.Equal(-30f, cam.zoomOut);
            Assert.Equal(12f, cam.desiredXOffset);

            player.transform.position = new Vector3(800f, 0f, 0f);
            HostLoop.Run(3);
            // Leaving the zone drops ROOF, and zoom and offset return to 0.
            Assert.False(cam.CameraEventExists("ROOF"));
            Assert.Equal(0f, cam.zoomOut);
            Assert.Equal(0f, cam.desiredXOffset);
        }

        [Fact]
        public void Landing_swings_the_camera_up_level_with_the_player_and_zooms_in_behind_it()
        {
            GameKit.Reset();
            jCharInterface player = null;
            CameraManager cam = null;
            GameKit.LoadScene(() =>
            {
                SetPieceKit.Loading(1);
                player = SetPieceKit.Player(new Vector3(100f, 50f, 0f));
                cam = SetPieceKit.Camera(new Vector3(0f, 0f, -300f));
            });

            // The player stands at (100, 50, 0). Half a second into LANDING the camera is still
            // below the player's height.
            cam.ChangeCamState(CameraState.LANDING);
            HostLoop.RunSeconds(0.5f);
            Assert.True(cam.transform.position.y < 50f, "starts from below: " + cam.transform.position);

            // After 8 more seconds the camera is still in LANDING. It has settled 30 ahead on x at
            // 130, level on y at 50, and roughly 30 back on z.
            HostLoop.RunSeconds(8f);
            Assert.Equal(CameraState.LANDING, cam.cameraState);
            Assert.Equal(130f, cam.transform.position.x, 0);
            Assert.Equal(50f, cam.transform.position.y, 0);
            Assert.InRange(cam.transform.position.z, -32f, -29f);
        }

        [Fact]
        public void Stacked_camera_events_apply_the_newest_and_a_bull_waits_for_the_ensign()
        {
            GameKit.Reset();
            CameraManager cam = null;
            GameKit.LoadScene(() =>
            {
                SetPieceKit.Player(Vector3.zero);
                cam = SetPieceKit.Camera(Vector3.zero);
            });

            // Each new event goes on top and becomes current: CAVE gives -10, then ENSIGN
            // INSULTING gives -40.
            cam.AddCameraEvent("CAVE", new CameraEvent(10f, 0f));
            cam.AddCameraEvent("ENSIGN INSULTING", new CameraEvent(40f, 5f));
            // BULL is refused while ENSIGN INSULTING is present, so the zoom stays at -40.
            cam.AddCameraEvent("BULL", new CameraEvent(70f, 0f));
            Assert.False(cam.CameraEventExists("BULL"));
            Assert.Equal(-40f, cam.zoomOut);

            // Removing a buried event keeps the top one; removing the top one applies the next.
            cam.RemoveCameraEvent("CAVE");
            Assert.Equal(-40f, cam.zoomOut);
            cam.AddCameraEvent("CAVE", new CameraEvent(10f, 0f));
            cam.RemoveCameraEvent("CAVE");
            Assert.Equal(-40f, cam.zoomOut);
            // Clearing empties every event, resets the zoom to 0 and removes ENSIGN INSULTING.
            cam.ClearAllCameraEvents();
            Assert.Equal(0f, cam.zoomOut);
            Assert.False(cam.CameraEventExists("ENSIGN INSULTING"));
        }

        [Fact]
        public void A_bloom_flash_fades_in_holds_for_its_time_or_until_ended_and_fades_out()
        {
            GameKit.Reset();
            CameraManager cam = null;
            GameKit.LoadScene(() =>
            {
                SetPieceKit.UI();
                SetPieceKit.Player(Vector3.zero);
                cam = SetPieceKit.Camera(Vector3.zero);
            });
            Bloom bloom = cam.GetComponent<Bloom>();
            // Bloom starts switched off until a flash asks for it.
            Assert.False(bloom.enabled);

            // A flash to intensity 2 with a 0.5 auto-off time. At 0.6 s it is fully on, and 1.5 s
            // later it has faded to 0 and bloom is disabled again.
            cam.BloomEffect(2f, 0.5f, 0.2f, 1f);
            HostLoop.RunSeconds(0.6f);
            Assert.True(bloom.enabled);
            Assert.Equal(2f, bloom.bloomIntensity);
            HostLoop.RunSeconds(1.5f);
            Assert.Equal(0f, bloom.bloomIntensity);
            Assert.False(bloom.enabled);

            // With no auto-off time the bloom holds until the flash ends it.
            cam.BloomEffect(2f, 0f, 0.2f, 1f);
            // Three seconds is well past the earlier hold time, yet the intensity stays at 2.
            HostLoop.RunSeconds(3f);
            Assert.Equal(2f, bloom.bloomIntensity);
            cam.EndBloomEffect();
            HostLoop.RunSeconds(1.5f);
            Assert.False(bloom.enabled);
        }

        [Fact]
        public void A_pocket_zone_holds_the_camera_on_the_pocket_until_the_player_leaves_its_range()
        {
            GameKit.Reset();
            jCharInterface player = null;
            CameraManager cam = null;
            GameKit.LoadScene(() =>
            {
                // The run scene, whose running camera follows the hero and asks the power-ups for binoculars.
                FightKit.BuildRun();
                player = Object.FindObjectOfType<jCharInterface>();
                // Kinematic, so the run's physics does not carry the hero away from where the test
                // places him.
                player.GetComponent<Rigidbody>().isKinematic = true;
                cam = Object.FindObjectOfType<CameraManager>();
                cam.transform.position = new Vector3(0f, 0f, -100f);
                PocketCam zone = SetPieceKit.Trigger("Pocket Zone", new Vector3(500f, 0f, 0f), 100f).gameObject.AddComponent<PocketCam>();
            });
            // Before the player reaches the zone, the camera is still OFF.
            Assert.Equal(CameraState.OFF, cam.cameraState);

            // At x 480 the player is inside the zone's 450 to 550 span. After 3 s the camera is in
            // POCKET, between 300 and 600 on x and between -110 and -20 on z.
            player.transform.position = new Vector3(480f, 0f, 0f);
            HostLoop.RunSeconds(3f);
            Assert.Equal(CameraState.POCKET, cam.cameraState);
            Assert.InRange(cam.transform.position.x, 300f, 600f);
            Assert.InRange(cam.transform.position.z, -110f, -20f);

            // 200 past the pocket's centre at 600 hands the camera back to running.
            player.transform.position = new Vector3(801f, 0f, 0f);
            // Two frames are enough for the camera to switch back to RUNNING.
            HostLoop.Run(2);
            Assert.Equal(CameraState.RUNNING, cam.cameraState);
        }

        [Fact]
        public void Distance_to_zoom_zooms_in_across_the_ring_unless_turned_off()
        {
            GameKit.Reset();
            jCharInterface player = null;
            CameraManager cam = null;
            DistanceToZoom zoom = null;
            GameKit.LoadScene(() =>
            {
                player = SetPieceKit.Player(new Vector3(225f, 0f, 0f));
                cam = SetPieceKit.Camera(Vector3.zero);
                // The zoom is built with the player 225 from the camera, which the assert expects
                // to give -50.
                zoom = GameKit.Add<DistanceToZoom>("Zoom");
            });
            Assert.Equal(-50f, cam.zoomOut, 3);

            // Closer means more zoom: at 100 from the camera, one frame gives -100.
            player.transform.position = new Vector3(100f, 0f, 0f);
            HostLoop.Run(1);
            Assert.Equal(-100f, cam.zoomOut, 3);

            // With turnedOff set, moving out to 250 leaves the zoom at -100 instead of easing it
            // back.
            zoom.turnedOff = true;
            player.transform.position = new Vector3(250f, 0f, 0f);
            HostLoop.Run(1);
            Assert.Equal(-100f, cam.zoomOut, 3);
        }
    }
}
