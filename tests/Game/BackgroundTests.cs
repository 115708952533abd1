using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class BackgroundTests : GameTest
    {
        /// <summary>
        /// A run background already in the Running scroll state, with its twinkle particles as a
        /// child, so LoadWorld has a sky to scroll from the first frame.
        /// </summary>
        static RunBG RunBackground()
        {
            RunBG run = Textured("Run BG").gameObject.AddComponent<RunBG>();
            GameKit.Add<ParticleSystem>("Thermo Twinkles", run.transform);
            GameKit.Set(run, "initialScrollState", RunBGScrollState.Running);
            return run;
        }

        /// <summary>
        /// Each call makes its own Material on the "Sky" shader, so a test can read the offsets and
        /// floats the component writes to this renderer alone.
        /// </summary>
        static MeshRenderer Textured(string name)
        {
            MeshRenderer renderer = GameKit.Add<MeshRenderer>(name);
            renderer.material = new Material(Shader.Find("Sky"));
            return renderer;
        }

        /// <summary>
        /// A one-sprite collection whose bounds set the sprite's size. For example, a size of (100,
        /// 50, 0) gives a half-width of 50, which the wrap test allows for.
        /// </summary>
        static tk2dSprite Sprite(GameObject go, string name, Vector3 size)
        {
            tk2dSprite sprite = go.AddComponent<tk2dSprite>();
            tk2dSpriteCollectionData collection = ScriptableObject.CreateInstance<tk2dSpriteCollectionData>();
            collection.spriteDefinitions.Add(new tk2dSpriteDefinition(name) { bounds = new Bounds(Vector3.zero, size) });
            sprite.Collection = collection;
            return sprite;
        }

        // G23
        [Fact]
        public void In_the_head_sequence_the_background_field_slides_away_and_the_sky_scrolls_faster()
        {
            GameKit.Reset();
            jBGManager bg = null;
            RunBG run = null;
            GameObject root = null;
            GameKit.LoadScene(() =>
            {
                SetPieceKit.Loading(4);
                SetPieceKit.UI();
                SetPieceKit.Player(Vector3.zero);
                CameraManager cam = SetPieceKit.Camera(new Vector3(0f, 0f, -100f));
                jSpawnMangager spawner = GameKit.Add<jSpawnMangager>("SpawnManager");
                spawner.LevelName = "World-4";
                // Switched off so its updates never run. It only carries the level name.
                spawner.enabled = false;
                root = new GameObject("BG Objects");
                // bg is never handed root, so this tag is its only way to the field whose position
                // the head-sequence asserts read.
                root.tag = "BGObjRoot";
                GameKit.Child("Layout A", root.transform);
                run = RunBackground();
                bg = GameKit.Add<jBGManager>("BG Manager");
                bg.runBG = run;
                GameKit.Set(bg, "MainCam", cam.GetComponent<Camera>());
            });
            bg.LoadWorld();
            Material sky = run.renderer.material;
            float runStart = sky.mainTextureOffset.x;
            // Two seconds at the running speed of 0.0066 a second give an offset of 0.0132,
            // checked to three decimals.
            HostLoop.RunSeconds(2f);
            Assert.Equal(0.0066f * 2f, sky.mainTextureOffset.x - runStart, 3);

            bg.SetBGAnimHeadSeq();
            float headStart = sky.mainTextureOffset.x;
            HostLoop.RunSeconds(2f);
            // World 4's field speeds up to 200 a second over a second: 100 + 200 to the left.
            Assert.InRange(root.transform.position.x, -310f, -290f);
            Assert.Equal(0.06f * 2f, sky.mainTextureOffset.x - headStart, 3);

            // Only a second after asking for 50, the field is already near y 50 and is still
            // marked as moving away.
            bg.MoveAwayForHeadSeq(50f);
            HostLoop.RunSeconds(1f);
            Assert.True(bg.movingAwayForHeadSeq);
            Assert.InRange(root.transform.position.y, 49f, 51f);
        }

        [Fact]
        public void A_looping_background_object_past_the_left_edge_wraps_out_of_sight_to_the_right()
        {
            GameKit.Reset();
            Camera cam = null;
            BGObject looping = null, still = null;
            GameKit.LoadScene(() =>
            {
                cam = GameKit.Add<Camera>("BG Cam");
                cam.transform.position = new Vector3(0f, 0f, -100f);
                GameObject root = new GameObject("BG Objects");
                // Both objects start at x -400 and differ only in bLooping. The one that stays put
                // shows that the wrap comes from looping alone.
                foreach (bool loop in new[] { true, false })
                {
                    GameObject go = GameKit.Child(loop ? "Mountain" : "Tower", root.transform);
                    go.transform.position = new Vector3(-400f, 0f, 0f);
                    BGObject obj = go.AddComponent<BGObject>();
                    obj.BGRoot = root.transform;
                    obj.BGCam = cam;
                    obj.MySprite = Sprite(go, "BGO_Mountain", new Vector3(100f, 50f, 0f));
                    obj.bLooping = loop;
                    if (loop) looping = obj; else still = obj;
                }
            });
            HostLoop.Run(2);

            // This is half the view's width at the objects' depth, 100 in front of the camera. At
            // the default 60° field of view and a 16:9 aspect it is 100 × 0.577 × 1.78 ≈ 102.6.
            float halfView = 100f * Mathf.Tan(cam.fieldOfView / 2f * Mathf.Deg2Rad) * cam.aspect;
            // Subtracting the sprite's half-width of 50 puts its left edge, and so the whole
            // sprite, past the right side of the view.
            Assert.True(looping.transform.position.x - 50f > halfView, "wrapped into view at " + looping.transform.position.x);
            Assert.Equal(-400f, still.transform.position.x);

            // ResetPos puts the object back at the x it started from.
            looping.ResetPos();
            Assert.Equal(-400f, looping.transform.position.x);
        }

        [Fact]
        public void A_scrolling_tiled_layer_that_leaves_the_bg_camera_on_the_left_comes_back_on_the_right()
        {
            GameKit.Reset();
            Camera cam = null;
            BGScroll layer = null;
            GameKit.LoadScene(() =>
            {
                cam = GameKit.Add<Camera>("BG Cam");
                // The layer is never given the camera, so it has to find it by this tag.
                cam.tag = "BGCam";
                cam.transform.position = new Vector3(0f, 0f, -100f);
                GameObject go = new GameObject("Clouds Layer");
                go.AddComponent<Rigidbody>().useGravity = false;
                go.AddComponent<tk2dTiledSprite>().dimensions = new Vector2(400f, 100f);
                layer = go.AddComponent<BGScroll>();
                layer.fLayerDist = 300f;
                layer.ScrollSpeed = new Vector2(-20f, 0f);
            });
            // Right after load, the layer's body already moves at ScrollSpeed.
            Assert.Equal(new Vector3(-20f, 0f, 0f), layer.GetComponent<Rigidbody>().velocity);

            // This is far past the left edge of the view. The z of 200 is checked after the wrap,
            // which must move x alone.
            layer.transform.position = new Vector3(-2000f, 0f, 200f);
            HostLoop.Run(1);

            Assert.True(cam.WorldToScreenPoint(layer.transform.position).x > cam.pixelWidth);
            Assert.Equal(200f, layer.transform.position.z);
        }

        [Fact]
        public void The_sky_fades_through_its_three_stages_and_wraps()
        {
            GameKit.Reset();
            jSkyFade fade = null;
            GameKit.LoadScene(() => fade = Textured("Sky").gameObject.AddComponent<jSkyFade>());
            Material sky = fade.GetComponent<Renderer>().material;
            Assert.Equal(1f, sky.GetFloat("_Stage"));

            // The ranges pin the timings only loosely: blend is near half after 11.5 seconds, and
            // two seconds later stage 2 starts with blend 0.
            HostLoop.RunSeconds(11.5f);
            Assert.InRange(sky.GetFloat("_Blend"), 0.4f, 0.6f);
            HostLoop.RunSeconds(2f);
            Assert.Equal(2f, sky.GetFloat("_Stage"));
            Assert.Equal(0f, sky.GetFloat("_Blend"));

            // After the third stage, the stages wrap back to 1.
            HostLoop.RunSeconds(60f);
            Assert.Equal(1f, sky.GetFloat("_Stage"));

            // Once stopped at stage 1, the sky is still there 60 seconds on.
            fade.StopMe();
            HostLoop.RunSeconds(60f);
            Assert.Equal(1f, sky.GetFloat("_Stage"));
        }

        [Fact]
        public void The_moon_shows_todays_phase_or_full_through_the_secret_access()
        {
            GameKit.Reset();
            MoonPhase moon = null;
            GameKit.LoadScene(() => moon = GameKit.Add<tk2dSprite>("Moon").gameObject.AddComponent<MoonPhase>());
            // The phase follows today's date, so only the sprite name's prefix can be checked.
            Assert.InRange(moon.Phase, 1f, 30f);
            Assert.StartsWith("BGO_MoonPhase-", moon.moonSprite.CurrentSprite.name);

            // The flag is static, so the finally turns it back off even when an assert fails.
            // Otherwise later tests would see the full moon.
            jSpawnMangager.moonSecretAccess = true;
            try
            {
                GameKit.LoadScene(() => moon = GameKit.Add<tk2dSprite>("Moon").gameObject.AddComponent<MoonPhase>());
                Assert.Equal("BGO_MoonPhase-08", moon.moonSprite.CurrentSprite.name);
            }
            finally
            {
                jSpawnMangager.moonSecretAccess = false;
            }
        }

        [Fact]
        public void World_5s_ground_darkens_phase_by_phase_turning_on_magma_and_then_lightning()
        {
            GameKit.Reset();
            EarthNightBG nightBG = null;
            GameKit.LoadScene(() =>
            {
                SetPieceKit.Loading(5);
                nightBG = GameKit.Add<EarthNightBG>("EarthNight BG");
                // There are three ground sprites, one for each phase 0 to 2, and two transition
                // sprites, one for each step between phases.
                GameKit.Set(nightBG, "groundSprites", new[] { new Sprite { name = "Ground 0" }, new Sprite { name = "Ground 1" }, new Sprite { name = "Ground 2" } });
                GameKit.Set(nightBG, "transGroundSprites", new[] { new Sprite { name = "Trans 0" }, new Sprite { name = "Trans 1" } });
                // One cooldown for each phase. Phase 0 has no magma to cool.
                nightBG.magmaCooldowns = new[] { 0f, 2f, 2f };
            });
            int n = 0;
            jBuilderSegement Segment()
            {
                jBuilderSegement segment = GameKit.Add<jBuilderSegement>("Ground Segment " + n++);
                segment.enabled = false;
                segment.groundSprites = new[] { GameKit.Add<SpriteRenderer>("Ground", segment.transform) };
                segment.magmaCollider = GameKit.Add<BoxCollider>("Magma", segment.transform);
                // The segment takes the sprite for the phase current when it is made.
                nightBG.SetGroundSprite(segment);
                return segment;
            }

            jBuilderSegement first = Segment();
            Assert.Equal("Ground 0", first.groundSprites[0].sprite.name);
            Assert.False(first.magmaCollider.enabled);

            // The first segment made after a phase change is the transition piece. Only the one
            // after it gets the new phase's ground.
            nightBG.NextPhase(false, true);
            jBuilderSegement trans = Segment();
            Assert.Equal("Trans 0", trans.groundSprites[0].sprite.name);
            Assert.True(trans.earthNightTransPiece);
            jBuilderSegement second = Segment();
            Assert.Equal("Ground 1", second.groundSprites[0].sprite.name);
            Assert.True(second.magmaCollider.enabled);
            Assert.True(nightBG.magmaActive);
            Assert.False(nightBG.doLightning);

            // A magma hit cools the magma down for the phase's time.
            nightBG.MagmaHit();
            Assert.False(nightBG.magmaActive);
            // One second into phase 1's two-second cooldown, the magma is still off.
            HostLoop.RunSeconds(1f);
            Assert.False(nightBG.magmaActive);

            nightBG.NextPhase(false, true);
            // This is the transition piece into phase 2, and it is not checked.
            Segment();
            Assert.Equal("Ground 2", Segment().groundSprites[0].sprite.name);
            Assert.True(nightBG.doLightning);
            // groundPhase is static. The first segment's "Ground 0" shows it began at 0 in this
            // test.
            Assert.Equal(2, EarthNightBG.groundPhase);
        }

        [Fact]
        public void Clouds_stretch_with_the_camera_and_foreground_clouds_drift_in_slow_motion()
        {
            GameKit.Reset();
            InfClouds clouds = null;
            FGObject fg = null;
            Camera fgCam = null;
            GameKit.LoadScene(() =>
            {
                SetPieceKit.UI();
                Camera main = GameKit.Add<Camera>("Main Camera");
                main.tag = "MainCamera";
                main.transform.position = new Vector3(100f, 0f, -100f);
                clouds = GameKit.Add<InfClouds>("Clouds");
                clouds.Clouds = new[] { GameKit.Add<tk2dTiledSprite>("Cloud Layer", clouds.transform) };
                jBGManager bg = GameKit.Add<jBGManager>("BG Manager");
                fgCam = GameKit.Add<Camera>("FG Cam");
                fgCam.transform.position = new Vector3(0f, 0f, -50f);
                bg.FGCam = fgCam;
                fg = GameKit.Add<MeshRenderer>("FG Cloud").gameObject.AddComponent<FGObject>();
                fg.transform.position = new Vector3(0f, 0f, 30f);
                fg.Dir = Vector3.left;
                // A range from 10 to 10 fixes the speed at 10.
                fg.Speed = new FGObject.floatRange(10f, 10f);
                fg.bLoop = false;
            });
            Assert.Equal(4096f + 200f, clouds.Clouds[0].dimensions.x);

            Time.timeScale = 0.1f;
            float x = fg.transform.position.x;
            HostLoop.RunSeconds(1f);
            // At speed 10 along Dir, one second under the 0.1 time scale moves the cloud 10 to the
            // left.
            Assert.Equal(x - 10f, fg.transform.position.x, 1);
            // The cloud's z follows the FG camera, -50 + 30 = -20, rather than keeping its own 30.
            Assert.Equal(fgCam.transform.position.z + 30f, fg.transform.position.z);

            // Off screen and not looping, it switches itself off.
            fg.GetComponent<Renderer>().enabled = false;
            HostLoop.Run(1);
            Assert.False(fg.gameObject.activeSelf);
        }
    }
}
