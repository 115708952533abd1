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
                seg.Left.gameObject.AddComponent<MeshRenderer>();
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
            FightKit.Wire(GameKit.Add<jBGManager>("jBGManager"));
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

        /// <summary>The world's scene loading beside the run scene: its level data object.</summary>
        internal static void LoadLevel(string levelName, int world, params GameObject[] dragons)
        {
            GameObject bg = new GameObject("BG Objects");
            bg.tag = "BGObjRoot";
            new GameObject("Layout 0").transform.SetParent(bg.transform, false);
            GameObject info = new GameObject("LevelInfo");
            info.SetActive(false);
            LevelInfoLoader level = FightKit.Wire(info.AddComponent<LevelInfoLoader>());
            GameKit.Set(level, "LevelName", levelName);
            GameKit.Set(level, "WorldNum", world);
            GameKit.Set(level, "DragonsInLevel", dragons);
            info.SetActive(true);
            HostLoop.Run(1);
        }

        // G9
        [Fact]
        public void The_level_loads_the_dragons_stage_xml_and_spawns_its_items_as_Syd_runs_the_segments()
        {
            GameKit.Reset();
            var err = new System.IO.StringWriter(); System.Console.SetError(err);
            GameKit.LoadScene(BuildWorld1);
            LoadLevel("World-1", 1, Dragon("Dragon1-1", "Dragon1-1 A", "Dragon1-1 B"));
            System.IO.File.WriteAllText("/tmp/g789.log", err.ToString());
            Assert.Null(HostLoop.LastException);
            jSpawnMangager sm = jSpawnMangager.m_instance;
            Assert.Equal("Dragon1-1", sm.ActiveStage[0].szActiveDragon);
        }
    }
}
