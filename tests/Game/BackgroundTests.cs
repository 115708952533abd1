using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class BackgroundTests
    {
        static RunBG RunBackground()
        {
            RunBG run = Textured("Run BG").gameObject.AddComponent<RunBG>();
            GameKit.Add<ParticleSystem>("Thermo Twinkles", run.transform);
            GameKit.Set(run, "initialScrollState", RunBGScrollState.Running);
            return run;
        }

        static MeshRenderer Textured(string name)
        {
            MeshRenderer renderer = GameKit.Add<MeshRenderer>(name);
            renderer.material = new Material(Shader.Find("Sky"));
            return renderer;
        }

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
                spawner.enabled = false;
                root = new GameObject("BG Objects");
                root.tag = "BGObjRoot";
                GameKit.Add<Transform>("Layout A", root.transform);
                run = RunBackground();
                bg = GameKit.Add<jBGManager>("BG Manager");
                bg.runBG = run;
                GameKit.Set(bg, "MainCam", cam.GetComponent<Camera>());
            });
            bg.LoadWorld();
            Material sky = run.renderer.material;
            float runStart = sky.mainTextureOffset.x;
            HostLoop.RunSeconds(2f);
            Assert.Equal(0.0066f * 2f, sky.mainTextureOffset.x - runStart, 3);

            bg.SetBGAnimHeadSeq();
            float headStart = sky.mainTextureOffset.x;
            HostLoop.RunSeconds(2f);
            // World 4's field speeds up to 200 a second over a second: 100 + 200 to the left.
            Assert.InRange(root.transform.position.x, -310f, -290f);
            Assert.Equal(0.06f * 2f, sky.mainTextureOffset.x - headStart, 3);

            bg.MoveAwayForHeadSeq(50f);
            HostLoop.RunSeconds(1f);
            Assert.True(bg.movingAwayForHeadSeq);
            Assert.InRange(root.transform.position.y, 49f, 51f);
            Assert.Null(HostLoop.LastException);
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
                foreach (bool loop in new[] { true, false })
                {
                    GameObject go = new GameObject(loop ? "Mountain" : "Tower");
                    go.transform.SetParent(root.transform, false);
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

            float halfView = 100f * Mathf.Tan(cam.fieldOfView / 2f * Mathf.Deg2Rad) * cam.aspect;
            Assert.True(looping.transform.position.x - 50f > halfView, "wrapped into view at " + looping.transform.position.x);
            Assert.Equal(-400f, still.transform.position.x);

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
                cam.tag = "BGCam";
                cam.transform.position = new Vector3(0f, 0f, -100f);
                GameObject go = new GameObject("Clouds Layer");
                go.AddComponent<Rigidbody>().useGravity = false;
                go.AddComponent<tk2dTiledSprite>().dimensions = new Vector2(400f, 100f);
                layer = go.AddComponent<BGScroll>();
                layer.fLayerDist = 300f;
                layer.ScrollSpeed = new Vector2(-20f, 0f);
            });
            Assert.Equal(new Vector3(-20f, 0f, 0f), layer.GetComponent<Rigidbody>().velocity);

            layer.transform.position = new Vector3(-2000f, 0f, 200f);
            HostLoop.Run(1);

            Assert.True(cam.WorldToScreenPoint(layer.transform.position).x > cam.pixelWidth);
            Assert.Equal(200f, layer.transform.position.z);
            Assert.Null(HostLoop.LastException);
        }

        [Fact]
        public void The_sky_fades_through_its_three_stages_and_wraps()
        {
            GameKit.Reset();
            jSkyFade fade = null;
            GameKit.LoadScene(() => fade = Textured("Sky").gameObject.AddComponent<jSkyFade>());
            Material sky = fade.GetComponent<Renderer>().material;
            Assert.Equal(1f, sky.GetFloat("_Stage"));

            HostLoop.RunSeconds(11.5f);
            Assert.InRange(sky.GetFloat("_Blend"), 0.4f, 0.6f);
            HostLoop.RunSeconds(2f);
            Assert.Equal(2f, sky.GetFloat("_Stage"));
            Assert.Equal(0f, sky.GetFloat("_Blend"));

            HostLoop.RunSeconds(60f);
            Assert.Equal(1f, sky.GetFloat("_Stage"));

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
            Assert.InRange(moon.Phase, 1f, 30f);
            Assert.StartsWith("BGO_MoonPhase-", moon.moonSprite.CurrentSprite.name);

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
    }
}
