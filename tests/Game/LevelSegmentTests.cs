/*
 * Builds what a run needs and tests the level's dragons. Dragon makes a dragon prefab with one
 * segment per stage file, each with a 1000-unit ground. BuildRunScene fills the main loader scene
 * that FightKit.BuildRun makes with what the run reaches. LoadRun registers one world scene per
 * dragon array, builds the main loader at index 1 and loads it, so a world scene is built only
 * when it is loaded later. LandOnDragon1_1 and JumpOffTheHead take the hero to a landing or out of
 * a head fight into the dive. The tests check stage spawning along segments, landing from the
 * skydive, and the head segment's trigger.
 */
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class LevelSegmentTests : GameTest
    {
        /// <summary>
        /// Ground colliders sit on this layer, and the movement's RayCastMask and the spawner's
        /// CamHaxMask both hold only it: 1 &lt;&lt; 8 is 256.
        /// </summary>
        internal const int DRAGON_LAYER = 8;

        /// <summary>Whether the run scenes built next hold Syd instead of Stan.</summary>
        internal static bool PlaySyd;

        /// <summary>
        /// A dragon prefab as the level holds it: one segment per stage file, each segment's first
        /// chunk holding the stage data and a body with one builder segment.
        /// </summary>
        internal static GameObject Dragon(string name, params string[] stages)
        {
            // A new prefab; the other overload also fills the moon dragon loaded from Resources.
            return Dragon(HostLoop.CreatePrefab(name), stages);
        }

        static GameObject Dragon(GameObject dragon, params string[] stages)
        {
            jDragComplete drag = dragon.AddComponent<jDragComplete>();
            drag.DragonTexture = new Material((Shader)null);
            foreach (string stage in stages)
            {
                // One chunk per stage, named after its stage, with its stage data read from
                // Resources/Stages.
                ChunkObject chunk = GameKit.Add<ChunkObject>(stage, dragon.transform);
                chunk.StageData = Resources.Load<TextAsset>("Stages/" + stage);
                // The chunk's body is a separate prefab holding a single builder segment.
                chunk.Body = HostLoop.CreatePrefab(stage + " Body");
                jBuilderSegement seg = GameKit.Add<jBuilderSegement>("Segment", chunk.Body.transform);
                seg.Left = GameKit.Child("Spine", seg.transform).transform;
                seg.Right = GameKit.Child("Right", seg.transform).transform;
                // The right end is 1000 units past the left, the spacing the first test expects
                // between consecutive bodies.
                seg.Right.localPosition = new Vector3(1000f, 0f, 0f);
                // A single UV entry for the segment's texture.
                seg.TexUVs = new float[] { 0f };
                GameKit.Set(seg, "body", seg.Left.gameObject);
                seg.Left.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                // The Collision child is the ground the player runs on.
                seg.Collision = GameKit.Child("Collision", seg.transform).transform;
                BoxCollider ground = seg.Collision.gameObject.AddComponent<BoxCollider>();
                // The box spans x 0 to 1000 and y -20 to 0, so its top sits at the segment's
                // height.
                ground.center = new Vector3(500f, -10f, 0f);
                ground.size = new Vector3(1000f, 20f, 100f);
                // The ground tag and dragon layer let the hero's raycasts find it.
                ground.gameObject.tag = "GroundItem";
                ground.gameObject.layer = DRAGON_LAYER;
                // Each stage becomes its own segment of one chunk, in the order the stages are
                // given.
                jDragComplete.Segment segment = new jDragComplete.Segment();
                segment.ChunkList.Add(new jDragComplete.Chunk { ChunkObj = chunk });
                drag.SegmentList.Add(segment);
            }
            return dragon;
        }

        /// <summary>The main loader scene: the run's managers and Stan, as FightKit builds them, with what the run itself reaches.</summary>
        internal static void BuildRunScene()
        {
            // PlaySyd picks the hero FightKit builds.
            FightKit.BuildRun(PlaySyd);
            // The inspector list holds every power-up, locked until the save or a pickup unlocks it.
            Object.FindObjectOfType<jPowerUpManager>().PowerUpList = System.Array.ConvertAll((PowerUpType[])System.Enum.GetValues(typeof(PowerUpType)),
                type => new jPowerUpManager.PowerUpItem { PowerUpType = type, ItemLevel = jPowerUpManager.PowerUpItem.UpgradeTier.LOCKED });
            // Three empty boot equips.
            jBaseMovement movement = Object.FindObjectOfType<jBaseMovement>();
            GameKit.Set(movement, "bootEquips", new jBaseMovement.BootEquip[3]);
            // The hero's raycasts see only the dragon layer's ground.
            GameKit.Set(movement, "RayCastMask", (LayerMask)(1 << DRAGON_LAYER));
            // The scene's tuning of the held-jump lift (the script's default is far stronger).
            GameKit.Set(movement, "DefaultJumpForceOverTimeVector", new Vector3(5f, 100f, 0f));
            // The chute overlays loaded from Resources get the renderer and animated sprite the
            // hero looks for.
            foreach (string chute in new[] { "ChuteOverlay", "ChuteRainbowOverlay" })
            {
                GameObject art = Resources.Load<GameObject>("CharOverlays/" + chute);
                art.AddComponent<MeshRenderer>();
                art.AddComponent<tk2dAnimatedSprite>();
            }
            // 2 heroes × 3 boots × 2 tiers make 12 overlays, such as CharOverlays/BootsStan/Spike
            // Boots Ultra.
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
            jUIControl ui = Object.FindObjectOfType<jUIControl>();
            // Six altitude segments, each with a Top and a Bottom child.
            ui.HUD.altSegments = new Transform[6];
            for (int i = 0; i < ui.HUD.altSegments.Length; i++)
            {
                ui.HUD.altSegments[i] = new GameObject("Alt Segment").transform;
                GameKit.Child("Top", ui.HUD.altSegments[i]);
                GameKit.Child("Bottom", ui.HUD.altSegments[i]);
            }
            // The dot animator is moved under the UI object.
            ui.HUD.altDotAnimator.transform.SetParent(ui.transform, false);
            var checklists = new System.Collections.Generic.List<SkydiveChecklist.ChecklistDragonList>();
            // Six empty dragon lists for the skydive checklist.
            for (int i = 0; i < 6; i++)
            {
                checklists.Add(new SkydiveChecklist.ChecklistDragonList { list = new System.Collections.Generic.List<SkydiveChecklist.ChecklistDragon>() });
            }
            GameKit.Set(ui.HUD.skydiveChecklist, "checklistDragonsPerWorld", checklists);
            CameraManager cam = Object.FindObjectOfType<CameraManager>();
            cam.speedLinesSprite.gameObject.AddComponent<AudioSource>();
            jSpawnMangager spawner = Object.FindObjectOfType<jSpawnMangager>();
            // The spawner gets the main camera and the dragon layer as its mask.
            GameKit.Set(spawner, "m_pMainCam", cam.GetComponent<Camera>());
            GameKit.Set(spawner, "CamHaxMask", (LayerMask)(1 << DRAGON_LAYER));
            FightKit.Wire(GameKit.Add<jBGManager>("jBGManager"));
            // A SkyCam trigger box, tagged SkyCam, rides on the hero.
            GameObject skyCam = new GameObject("SkyCam");
            skyCam.tag = "SkyCam";
            skyCam.AddComponent<BoxCollider>().isTrigger = true;
            skyCam.transform.SetParent(movement.transform, false);
            jLevelManager levels = FightKit.Wire(GameKit.Add<jLevelManager>("jLevelManager"));
            // Six level heights, all zero.
            levels.Heights = new float[6];
            SkyManager sky = FightKit.Wire(GameKit.Add<SkyManager>("SkyManager"));
            // Five skies; the first is given textures Sky1 A and Sky1 B and ground Ground1, the
            // fifth Sky5 A, Sky5 B and Ground5.
            sky.skyArray = new SkyManager.Sky[5];
            for (int i = 0; i < sky.skyArray.Length; i++)
            {
                sky.skyArray[i] = FightKit.Wire(new SkyManager.Sky());
                sky.skyArray[i].SkyTexturesStrings = new[] { "Sky" + (i + 1) + " A", "Sky" + (i + 1) + " B" };
                sky.skyArray[i].GroundPrefabName = "Ground" + (i + 1);
                sky.skyArray[i].cylinderTF.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                // Each ground holds its sprites: the ground and the fake near one.
                Transform ground = Resources.Load<GameObject>("SkyGrounds/Ground" + (i + 1)).transform;
                GameKit.Add<tk2dSprite>("Ground", ground);
                GameKit.Add<tk2dSprite>("Fake Ground", ground);
            }
        }

        /// <summary>
        /// Loads the main loader scene (build index 1) with the run scene's objects, and
        /// registers the world scenes (build index world + 1) with their level data object.
        /// </summary>
        internal static void LoadRun(params GameObject[][] worlds)
        {
            // No extra builder for the main loader scene.
            LoadRun(null, worlds);
        }

        internal static void LoadRun(System.Action more, params GameObject[][] worlds)
        {
            // The first dragon array becomes World-1 at build index 2, the second World-2 at index
            // 3.
            for (int w = 0; w < worlds.Length; w++)
            {
                GameObject[] dragons = worlds[w];
                string levelName = "World-" + (w + 1);
                HostLoop.RegisterScene(w + 2, levelName, () =>
                {
                    // The level pool is kept through scene loads (UnloadWorld destroys it), so what
                    // it spawns, and the player on a dragon's head, stay with it.
                    SpawnPool pool = GameKit.Add<SpawnPool>(levelName);
                    Object.DontDestroyOnLoad(pool.gameObject);
                    // The pool can spawn ScrapGroup, the name the tests look up spawned items by,
                    // and StartNextSegement.
                    GameObject scraps = HostLoop.CreatePrefab("ScrapGroup");
                    scraps.AddComponent<tk2dSprite>();
                    pool.prefabList.Add(scraps.transform);
                    GameObject next = HostLoop.CreatePrefab("StartNextSegement");
                    next.AddComponent<StartNextSegment>();
                    pool.prefabList.Add(next.transform);
                    // The background root is tagged BGObjRoot and holds one layout.
                    GameObject bg = new GameObject("BG Objects");
                    bg.tag = "BGObjRoot";
                    GameKit.Child("Layout 0", bg.transform);
                    // The level info gets its name, world and dragons by reflection.
                    LevelInfoLoader level = FightKit.Wire(GameKit.Add<LevelInfoLoader>("LevelInfo"));
                    GameKit.Set(level, "LevelName", levelName);
                    GameKit.Set(level, "WorldNum", w + 1);
                    GameKit.Set(level, "DragonsInLevel", dragons);
                    // One top-down dragon whose collision trigger points back at its layer as
                    // dragon index 0.
                    GameObject topDowns = HostLoop.CreatePrefab("TopDowns");
                    jTopDown3D layer = topDowns.AddComponent<jTopDown3D>();
                    layer.DragonsInPool = new[] { new jTopDown3D.Drag3D { myRenderer = GameKit.Add<MeshRenderer>("Dragon", topDowns.transform) } };
                    jTopDown3DColTrigger touch = layer.DragonsInPool[0].myRenderer.gameObject.AddComponent<jTopDown3DColTrigger>();
                    touch.TopDownControl = layer;
                    touch.DragIndex = 0;
                    GameKit.Set(level, "TopDowns", topDowns.transform);
                });
            }
            // The full moon's dragon, which world 1 adds on full-moon days.
            Dragon(Resources.Load<GameObject>("SpecialCaseDragons/Moon"), "Dragon1-1 B");
            // The project's physics settings.
            Physics.gravity = new Vector3(0f, -120f, 0f);
            // The main loader is registered after the worlds and loaded at index 1; its builder
            // makes the run scene, then the extra objects.
            HostLoop.RegisterScene(1, "MainLoader", () =>
            {
                BuildRunScene();
                more?.Invoke();
            });
            // The hero exists once the load returns, so its movement is switched on before the
            // first frame runs.
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
            jCharInterface.instance.movement.enabled = true;
            HostLoop.Run(1);
        }

        /// <summary>World 1 loaded and the hero landed on its first dragon, running.</summary>
        internal static void LandOnDragon1_1(bool syd = false)
        {
            // Syd is used only for this load; clearing it keeps later scenes on Stan.
            PlaySyd = syd;
            // One world with one dragon of two stages, A and B.
            LoadRun(new[] { Dragon("Dragon1-1", "Dragon1-1 A", "Dragon1-1 B") });
            PlaySyd = false;
            // 2 is the build index LoadRun gives World-1.
            jCharInterface.instance.StartCoroutine(LanteRia.Singleton<LoadingManager>.instance.LoadToWorld(2, false));
            HostLoop.Run(5);
            // The ship opens and the hero jumps off onto the dragon's first segment.
            jCharInterface.instance.StartFirstLanding();
            // Eight seconds cover the ship opening and the landing.
            HostLoop.RunSeconds(8f);
        }

        /// <summary>The end of a head fight: one stab kills the dragon and the hero jumps off into the dive.</summary>
        internal static void JumpOffTheHead()
        {
            // The head is made under the level's pool, which survives scene loads, and placed at
            // the hero.
            World1DragonHeadSequence seq = HeadFightTests.Head(PoolManager.Pools[jSpawnMangager.m_instance.LevelName].transform);
            seq.transform.position = jCharInterface.instance.transform.position;
            HostLoop.Run(1);
            // At 100 percent one stab kills the dragon.
            HeadFightTests.Fight(seq, 100f);
            GameKit.Press("Jump", 1);
            // Up to 2000 frames, stopping as soon as the hero is diving.
            for (int i = 0; i < 2000 && jCharInterface.instance.movement.movementMode != jBaseMovement.eMovementMode.DIVE; i++)
            {
                HostLoop.Run(1);
            }
        }

        static Vector3[] Spawned(string prefab)
        {
            // Positions of every active object with the prefab's name.
            return Object.FindObjectsOfType<Transform>().Where(t => t.name == prefab).Select(t => t.position).ToArray();
        }

        // G9
        [Fact]
        public void Stan_lands_on_the_dragon_and_its_stage_xml_spawns_each_segments_items_as_he_runs()
        {
            GameKit.Reset();
            LandOnDragon1_1();
            jSpawnMangager sm = jSpawnMangager.m_instance;
            // Both stages of Dragon1-1 are active after the landing, the hero runs and the dragon
            // is named 1-1.
            Assert.Equal(new[] { "Dragon1-1", "Dragon1-1" }, sm.ActiveStage.Select(st => st.szActiveDragon));
            Assert.Equal(jBaseMovement.eMovementMode.RUN, jCharInterface.instance.movement.movementMode);
            Assert.Equal("1-1", sm.currentDragonName);

            HostLoop.RunSeconds(12f);
            // Twelve seconds of running bring the hero onto the second segment, index 1.
            Assert.Equal(1, sm.nCurSegment);
            Vector3 first = sm.ActiveStage[0].Body.transform.position;
            Vector3 second = sm.ActiveStage[1].Body.transform.position;
            // Bodies chain along the segment's 1000-unit length.
            Assert.Equal(first + Vector3.right * 1000f, second);
            Vector3 lift = new Vector3(0f, 150f, 0f);
            // Each scrap stands 150 above its body, at 300 and 600 along the first segment and 200
            // along the second.
            Assert.Equal(new[] { first + Vector3.right * 300f + lift, first + Vector3.right * 600f + lift, second + Vector3.right * 200f + lift }, Spawned("ScrapGroup"));
        }

        // G9: the landings after the first, from the skydive.
        [Fact]
        public void Touching_a_dragon_seen_below_in_the_skydive_lands_on_that_dragon()
        {
            GameKit.Reset();
            // The second dragon uses stage B, whose scraps the last assert looks for.
            SkydiveTests.StartWorld1(-8000f, Dragon("Dragon1-1", "Dragon1-1 A"), Dragon("Dragon1-2", "Dragon1-1 B"));
            JumpOffTheHead();
            // Jump is held through the dive.
            GameKit.Player.HostHold("Jump", true);
            jBaseMovement hero = jCharInterface.instance.movement;
            // The first top-down layer of the world's other dragons shows straight below.
            HostLoop.Run(1);
            jTopDown3D layer = Object.FindObjectOfType<jTopDown3D>();
            Assert.Equal("Dragon1-2", layer.DragonsInPool[0].myInfo.name);
            // Up to 1500 frames, stopping once the hero is below the top-down layer.
            for (int i = 0; i < 1500 && hero.transform.position.y > layer.transform.position.y; i++)
            {
                HostLoop.Run(1);
            }
            // The hero's skydive box reaches the dragon's back (the engine's trigger message).
            Collider skydiveBox = (Collider)typeof(jBaseMovement).GetField("SkydiveBox", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(hero);
            layer.GetComponentInChildren<jTopDown3DColTrigger>().SendMessage("OnTriggerEnter", skydiveBox);
            // Eight seconds for the landing to finish.
            HostLoop.RunSeconds(8f);

            jSpawnMangager sm = jSpawnMangager.m_instance;
            Assert.Equal(jBaseMovement.eMovementMode.RUN, hero.movementMode);
            Assert.Equal("Dragon1-2", sm.ActiveStage[0].szActiveDragon);
            Assert.Equal("1-2", sm.currentDragonName);
            // The dragon landed on leaves the level's list, emptying its slot.
            Assert.Null(sm.DragonsInLevel[1]);
            // The new body spawns its scrap at 200 along and 150 up.
            Assert.Contains(sm.ActiveStage[0].Body.transform.position + new Vector3(200f, 150f, 0f), Spawned("ScrapGroup"));
        }

        [Fact]
        public void Entering_the_head_segment_switches_its_pieces_on_and_starts_the_head_fight()
        {
            GameKit.Reset();
            LandOnDragon1_1();
            // The segment and the head inside it wake together when the segment is switched on.
            GameObject segment = new GameObject("Head Segment");
            segment.SetActive(false);
            jBuilderSegement seg = segment.AddComponent<jBuilderSegement>();
            // The HEAD trigger type makes the segment drive the head fight.
            GameKit.Set(seg, "m_TriggerType", jBuilderSegement.MyTriggerType.HEAD);
            GameObject head = HeadFightTests.Head(segment.transform).gameObject;
            segment.SetActive(true);
            HostLoop.Run(1);

            // Leaving the segment switches the head off; entering it switches the head on and puts
            // the hero in PREBOSS.
            segment.SendMessage("OnTriggerExit", jCharInterface.instance.movement.DiveBox);
            Assert.False(head.activeSelf);
            segment.SendMessage("OnTriggerEnter", jCharInterface.instance.movement.DiveBox);
            Assert.True(head.activeSelf);
            Assert.Equal(jBaseMovement.eMovementMode.PREBOSS, jCharInterface.instance.movement.movementMode);
        }
    }
}
