using PathologicalGames;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class LevelSegmentTests
    {
        /// <summary>
        /// A dragon prefab as the level holds it: one segment per stage file, each segment's first
        /// chunk holding the stage data and a body with one builder segment.
        /// </summary>
        internal static GameObject Dragon(string name, params string[] stages)
        {
            GameObject dragon = HostLoop.CreatePrefab(name);
            jDragComplete drag = dragon.AddComponent<jDragComplete>();
            foreach (string stage in stages)
            {
                ChunkObject chunk = GameKit.Add<ChunkObject>(stage, dragon.transform);
                chunk.StageData = Resources.Load<TextAsset>("Stages/" + stage);
                chunk.Body = HostLoop.CreatePrefab(stage + " Body");
                jBuilderSegement seg = GameKit.Add<jBuilderSegement>("Segment", chunk.Body.transform);
                new GameObject("Spine").transform.SetParent(seg.transform, false);
                seg.Left = seg.transform.GetChild(0);
                seg.Right = new GameObject("Right").transform;
                seg.Right.SetParent(seg.transform, false);
                seg.Right.localPosition = new Vector3(2000f, 0f, 0f);
                seg.TexUVs = new float[] { 0f };
                GameKit.Set(seg, "body", seg.Left.gameObject);
                seg.Left.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                BoxCollider ground = seg.gameObject.AddComponent<BoxCollider>();
                ground.center = new Vector3(1000f, -10f, 0f);
                ground.size = new Vector3(2000f, 20f, 100f);
                seg.gameObject.tag = "GroundItem";
                jDragComplete.Segment segment = new jDragComplete.Segment();
                segment.ChunkList.Add(new jDragComplete.Chunk { ChunkObj = chunk });
                drag.SegmentList.Add(segment);
            }
            return dragon;
        }

        /// <summary>The run scene of world 1 with its level data object and level pool.</summary>
        internal static void BuildWorld1()
        {
            FightKit.BuildRun(1);
            GameKit.Set(Object.FindObjectOfType<jBaseMovement>(), "bootEquips", new jBaseMovement.BootEquip[3]);
            foreach (string chute in new[] { "ChuteOverlay", "ChuteRainbowOverlay" })
            {
                GameObject art = Resources.Load<GameObject>("CharOverlays/" + chute);
                art.AddComponent<MeshRenderer>();
                art.AddComponent<tk2dAnimatedSprite>();
            }
            foreach (string who in new[] { "BootsSyd/", "BootsStan/" })
            {
                foreach (string boots in new[] { "Double Boots", "Spike Boots", "Bouncey Boots" })
                {
                    foreach (string ultra in new[] { "", " Ultra" })
                    {
                        GameObject art = Resources.Load<GameObject>("CharOverlays/" + who + boots + ultra);
                        art.AddComponent<MeshRenderer>();
                        art.AddComponent<tk2dSprite>();
                        art.AddComponent<tk2dSpriteAnimator>();
                    }
                }
            }
            GameKit.Set(Object.FindObjectOfType<jSpawnMangager>(), "m_pMainCam", Object.FindObjectOfType<CameraManager>().GetComponent<Camera>());
            FightKit.Wire(GameKit.Add<jBGManager>("jBGManager"));
            GameObject skyCam = new GameObject("SkyCam");
            skyCam.tag = "SkyCam";
            skyCam.AddComponent<BoxCollider>().isTrigger = true;
            jLevelManager levels = FightKit.Wire(GameKit.Add<jLevelManager>("jLevelManager"));
            levels.Heights = new float[6];
            SkyManager sky = FightKit.Wire(GameKit.Add<SkyManager>("SkyManager"));
            sky.skyArray = new SkyManager.Sky[5];
            for (int i = 0; i < sky.skyArray.Length; i++)
            {
                sky.skyArray[i] = FightKit.Wire(new SkyManager.Sky());
                sky.skyArray[i].SkyTexturesStrings = new[] { "Sky" + (i + 1) + " A", "Sky" + (i + 1) + " B" };
                sky.skyArray[i].GroundPrefabName = "Ground" + (i + 1);
                sky.skyArray[i].cylinderTF.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                GameObject ground = Resources.Load<GameObject>("SkyGrounds/Ground" + (i + 1));
                GameKit.Add<tk2dSprite>("Sprite", ground.transform);
            }
            SpawnPool pool = GameKit.Add<SpawnPool>("World-1");
            GameObject scraps = HostLoop.CreatePrefab("ScrapGroup");
            scraps.AddComponent<tk2dSprite>();
            pool.prefabList.Add(scraps.transform);
            GameObject next = HostLoop.CreatePrefab("StartNextSegement");
            next.AddComponent<StartNextSegment>();
            pool.prefabList.Add(next.transform);
        }

        /// <summary>
        /// Loads the main loader scene (build index 1) with the run scene's objects, and
        /// registers the world scenes (build index world + 1) with their level data object.
        /// </summary>
        internal static void LoadRun(params GameObject[][] worlds)
        {
            for (int w = 0; w < worlds.Length; w++)
            {
                GameObject[] dragons = worlds[w];
                string levelName = "World-" + (w + 1);
                HostLoop.RegisterScene(w + 2, levelName, () =>
                {
                    GameObject bg = new GameObject("BG Objects");
                    bg.tag = "BGObjRoot";
                    new GameObject("Layout 0").transform.SetParent(bg.transform, false);
                    LevelInfoLoader level = FightKit.Wire(GameKit.Add<LevelInfoLoader>("LevelInfo"));
                    GameKit.Set(level, "LevelName", levelName);
                    GameKit.Set(level, "WorldNum", w + 1);
                    GameKit.Set(level, "DragonsInLevel", dragons);
                });
            }
            HostLoop.RegisterScene(1, "MainLoader", BuildWorld1);
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
            jCharInterface.instance.movement.enabled = true;
            HostLoop.Run(1);
        }

        // G9
        [Fact]
        public void The_level_loads_the_dragons_stage_xml_and_spawns_its_items_as_Syd_runs_the_segments()
        {
            GameKit.Reset();
            var err = new System.IO.StringWriter(); System.Console.SetError(err);
            LoadRun(new[] { Dragon("Dragon1-1", "Dragon1-1 A", "Dragon1-1 B") });
            jCharInterface.instance.StartCoroutine(LanteRia.Singleton<LoadingManager>.instance.LoadToWorld(2, false));
            HostLoop.Run(5);
            jSpawnMangager sm = jSpawnMangager.m_instance;
            Assert.Equal("Dragon1-1", sm.ActiveStage[0].szActiveDragon);
            err.WriteLine("=== landing");
            jCharInterface.instance.StartFirstLanding();
            for (int i = 0; i < 10; i++) { HostLoop.RunSeconds(0.5f); err.WriteLine("P " + jCharInterface.instance.transform.position + " v " + jCharInterface.instance._rigidbody.velocity + " body " + (sm.ActiveStage[0].Body != null ? sm.ActiveStage[0].Body.transform.position.ToString() + sm.ActiveStage[0].Body.scene.buildIndex : "none") + " dive " + jCharInterface.instance.movement.DiveBox.bounds + jCharInterface.instance.movement.DiveBox.enabled+ " g " + Physics.gravity); }
            System.IO.File.WriteAllText("/tmp/g789.log", err.ToString());
            Transform player = jCharInterface.instance.transform;
            Assert.Equal(jBaseMovement.eMovementMode.RUN, jCharInterface.instance.movement.movementMode);
            Vector3 body = sm.ActiveStage[0].Body.transform.position;
        }
    }
}
