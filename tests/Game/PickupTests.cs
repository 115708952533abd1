/*
 * Checks the run's pickups. It builds the run scene through RunScene.Build, makes prefabs for
 * scraps, eggs, balloons and a Faberge piece in code, and moves the player onto them so its
 * trigger touches them. Level pools named World-1 hold the spawned pieces, while scraps end up in
 * the Persistent pool. After each touch the tests run a few frames, then read the player, the
 * inventory, the HUD and the save. Static flags such as FabEgg.allFabEggsCollected outlive a test
 * and are cleared where a test depends on them.
 */
using PathologicalGames;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class PickupTests : GameTest
    {
        // G14
        [Fact]
        public void Touching_a_scrap_counts_its_water_files_it_and_saves_it()
        {
            RunScene.Build();
            tk2dSpriteCollectionData scraps = ScriptableObject.CreateInstance<tk2dSpriteCollectionData>();
            // The inventory gets an empty sprite collection, so the test can check that the filed
            // scrap points at this same object.
            GameKit.Set(Inventory.instance, "scrapsCollection", scraps);
            // The scrap is spawned away from the player at x = 50, so nothing is picked up until
            // the player is moved onto it.
            Transform scrap = PoolManager.Pools["Persistent"].Spawn(ScrapPrefab("SCR_BlackChunks"), new Vector3(50f, 0f, 0f), Quaternion.identity);
            HostLoop.Run(2);
            // The expected water is the market's value for this scrap today, read before the
            // touch.
            int value = RunScene.Value("SCR_BlackChunks");

            RunScene.Player.transform.position = scrap.position;
            HostLoop.Run(2);
            // Two frames on the scrap collect it; the player is then moved back to the origin, off
            // the scrap's spot.
            RunScene.Player.transform.position = Vector3.zero;

            Assert.False(scrap.gameObject.activeSelf);
            // The water is checked only after two more frames, since it is credited after the
            // scrap switches off.
            HostLoop.Run(2);
            Assert.Equal(value, RunScene.Player.water);
            InventoryItemData filed = Inventory.instance.scraps["SCR_BlackChunks"];
            Assert.Equal(1, filed.numberCollected);
            Assert.Same(scraps, filed.spriteCollection);
            Assert.Equal(Inventory.SPRITE_SCALE_SCRAPS, Inventory.TypeToSpriteScale(filed.type));
            Assert.Equal(1, SavedGameManager.instance.GetScraps()["SCR_BlackChunks"]);
        }

        [Fact]
        public void A_scrap_group_spawns_its_layout_of_scraps_and_leaves_the_level_pool()
        {
            RunScene.Build();
            Transform scrap = ScrapPrefab("SCR_Black");
            GameObject group = HostLoop.CreatePrefab("ScrapGroup");
            // Two children named after the scrap prefab mark where scraps go. With the group
            // spawned at (10, 0, 0), the locals (1, 2, 0) and (3, 0, 0) become (11, 2, 0) and (13,
            // 0, 0).
            GameKit.Child("SCR_Black", group.transform);
            group.transform.GetChild(0).localPosition = new Vector3(1f, 2f, 0f);
            GameKit.Child("SCR_Black", group.transform);
            group.transform.GetChild(1).localPosition = new Vector3(3f, 0f, 0f);
            group.AddComponent<jScrapGroup>().ScrapPerfabRefs = new[] { scrap };
            group.GetComponent<jScrapGroup>().RandomGroups = new Transform[0];
            SpawnPool level = RunScene.AddPool("World-1", group.transform);

            Transform spawned = level.Spawn("ScrapGroup", new Vector3(10f, 0f, 0f), Quaternion.identity);
            HostLoop.Run(1);

            // One frame after spawning, the group has switched itself off and its scraps sit in
            // the Persistent pool rather than the level pool.
            Assert.False(spawned.gameObject.activeSelf);
            j2DScraps[] scraps = PoolManager.Pools["Persistent"].GetComponentsInChildren<j2DScraps>();
            Assert.Equal(2, scraps.Length);
            Assert.True(Vector3.Distance(new Vector3(11f, 2f, 0f), scraps[0].transform.position) < 0.01f);
            Assert.True(Vector3.Distance(new Vector3(13f, 0f, 0f), scraps[1].transform.position) < 0.01f);
        }

        [Fact]
        public void An_egg_fills_its_HUD_slot_and_is_saved_scored_and_filed_but_not_while_collisions_are_blocked()
        {
            RunScene.Build();
            jEgg egg = EggPrefab("red-fire", 1);
            SpawnPool level = RunScene.AddPool("World-1", egg.transform);
            Transform blocked = level.Spawn(egg.transform, new Vector3(20f, 0f, 0f), Quaternion.identity);
            Transform taken = level.Spawn(egg.transform, new Vector3(40f, 0f, 0f), Quaternion.identity);

            // With collisions blocked for everything but scraps, standing on the first egg at x =
            // 20 leaves it active.
            RunScene.Player.blockCollisionsType = BlockCollisionsType.BlockAllButScraps;
            RunScene.Player.transform.position = blocked.position;
            HostLoop.Run(2);
            Assert.True(blocked.gameObject.activeSelf);

            RunScene.Player.blockCollisionsType = BlockCollisionsType.None;
            RunScene.Player.transform.position = taken.position;
            HostLoop.Run(2);

            Assert.False(taken.gameObject.activeSelf);
            // eggNum 1 picks HUD slot 1, which now shows the red-fire egg sprite. The save counts
            // the egg under its type, and the inventory files it under the sprite name with the
            // market value.
            Assert.Equal(1, RunScene.Player.eggsHeld);
            Assert.Equal("PU_Egg-Red-Fire", jUIControl.m_Instance.HUD.eggFilledSprites[1].CurrentSprite.name);
            Assert.Equal(1, SavedGameManager.instance.GetEggs()["red-fire"]);
            Assert.Equal(RunScene.Value("red-fire"), Inventory.instance.eggs["PU_Egg-Red-Fire"].waterValue);
            // The water is credited three frames later.
            HostLoop.Run(3);
            Assert.Equal(RunScene.Value("red-fire"), RunScene.Player.water);
        }

        [Fact]
        public void The_third_Faberge_piece_stops_time_completes_the_egg_on_the_HUD_and_gives_the_whole_egg()
        {
            // The flag is static and survives earlier tests, so it is cleared before the run is
            // built.
            FabEgg.allFabEggsCollected = false;
            UIFabEggManager hud = null;
            RunScene.Build(false, player =>
            {
                hud = GameKit.Add<UIFabEggManager>("FabEggHUD");
                GameKit.Set(hud, "frameToFlash", 2);
                FightKit.Wire(hud, slots: 0, live: false);
            });
            // The complete animation the level loader loads from Resources: the egg with its
            // animator and bolt child, and its background.
            GameObject anim = Resources.Load<GameObject>("FabEggComplete/FabEggCompleteAnim");
            anim.AddComponent<tk2dSprite>();
            tk2dSpriteAnimation library = ScriptableObject.CreateInstance<tk2dSpriteAnimation>();
            // Four frames at 10 fps, played once, make a clip of 0.4 s, well inside the 10 s run
            // below.
            library.clips.Add(new tk2dSpriteAnimationClip { name = "Complete", fps = 10f, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once,
                frames = new[] { new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame() } });
            anim.AddComponent<tk2dSpriteAnimator>().Library = library;
            GameKit.Add<tk2dSprite>("Bolt", anim.transform);
            // LoadCompleteAnim puts one animator copy under the HUD, counted with inactive
            // children included; by the end of the test it is gone again.
            hud.LoadCompleteAnim();
            Assert.Single(hud.GetComponentsInChildren<tk2dSpriteAnimator>(true));
            // The first two pieces are given directly, so touching the third completes the set.
            RunScene.PowerUps.PickupPowerup(PowerUpType.FABERGE1);
            RunScene.PowerUps.PickupPowerup(PowerUpType.FABERGE2);

            FabEgg piece = FabEggPickup(PowerUpType.FABERGE3, new Vector3(30f, 0f, 0f));
            HostLoop.Run(1);
            RunScene.Player.transform.position = piece.transform.position;
            // 1.5 s after the touch, time is stopped and all of the player's collisions are
            // blocked.
            HostLoop.RunSeconds(1.5f);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(BlockCollisionsType.BlockAll, RunScene.Player.blockCollisionsType);

            HostLoop.RunSeconds(10f);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(FabEgg.allFabEggsCollected);
            Assert.True(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.FABERGE_COMPLETE));
            Assert.Equal(BlockCollisionsType.None, RunScene.Player.blockCollisionsType);
            Assert.Empty(hud.GetComponentsInChildren<tk2dSpriteAnimator>(true));
        }

        [Fact]
        public void A_balloon_carries_a_weighted_pickup_and_pops_when_the_player_hits_it()
        {
            RunScene.Build();
            Transform scrap = ScrapPrefab("SCR_BlueChunks");
            GameObject root = HostLoop.CreatePrefab("BalloonRoot");
            GameObject go = GameKit.Child("Balloon", root.transform);
            go.AddComponent<Animator>();
            go.AddComponent<AudioSource>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>().isTrigger = true;
            jBalloon balloon = go.AddComponent<jBalloon>();
            balloon.attachPoint = GameKit.Child("AttachPoint", go.transform).transform;
            balloon.attachPoint.localPosition = new Vector3(0f, -3f, 0f);
            balloon.popForceVec = new Vector3(0f, 50f, 0f);
            // Both entries hold the same scrap prefab; the first has a spawn chance of 0, so only
            // the second carries weight.
            balloon.items = new[] { new jBalloon.BalloonItem { item = scrap, spawnChance = 0 }, new jBalloon.BalloonItem { item = scrap, spawnChance = 1 } };
            FightKit.Wire(balloon, slots: 0, live: false);
            SpawnPool level = RunScene.AddPool("World-1", root.transform);

            Transform spawned = level.Spawn("BalloonRoot", new Vector3(60f, 5f, 0f), Quaternion.identity);
            HostLoop.Run(1);
            jBalloon live = spawned.GetComponentInChildren<jBalloon>();
            Assert.NotNull(live.activeItem);
            // After one frame, the balloon carries a scrap as its own child.
            Assert.Same(live.transform, live.activeItem.transform.parent);

            j2DScraps carried = live.activeItem;
            // Gravity is off so the player does not fall away from the balloon's spot during the
            // two frames of contact.
            RunScene.Player.GetComponent<Rigidbody>().useGravity = false;
            RunScene.Player.transform.position = live.transform.position;
            HostLoop.Run(2);

            // The hit pops the balloon: the scrap is released into the Persistent pool, the
            // balloon's renderer turns off and the player is pushed upward. 0.6 s later the whole
            // root is switched off.
            Assert.Null(live.activeItem);
            Assert.Same(PoolManager.Pools["Persistent"].transform, carried.transform.parent);
            Assert.False(live.GetComponent<MeshRenderer>().enabled);
            Assert.True(RunScene.Player.GetComponent<Rigidbody>().velocity.y > 0f);
            HostLoop.RunSeconds(0.6f);
            Assert.False(spawned.gameObject.activeSelf);
        }

        [Fact]
        public void A_power_up_group_spawns_a_layout_and_fades_its_pickups_in_and_out()
        {
            RunScene.Build(false, null, PowerUpType.SHIELD);
            GameObject layout = HostLoop.CreatePrefab("Layout");
            // The layout holds one shield pickup, and the group builds its pickups from
            // possibleGroups.
            RunScene.PickupPrefab(PowerUpType.SHIELD, "PU_Shield").SetParent(layout.transform, false);
            PowerupGroup group = GameKit.Add<PowerupGroup>("PowerupGroup");
            GameKit.Set(group, "possibleGroups", new[] { layout });

            group.StartSpawnPowerups();
            HostLoop.RunSeconds(1.5f);
            jBasePowerUp pickup = group.GetComponentInChildren<jBasePowerUp>();
            // After 1.5 s the pickup has faded fully in and can be touched; FadeOutPowerups then
            // takes its alpha to 0 in the same time.
            Assert.Equal(1f, pickup.GetComponent<tk2dSprite>().color.a);
            Assert.True(pickup.GetComponent<Collider>().enabled);

            group.FadeOutPowerups();
            HostLoop.RunSeconds(1.5f);
            Assert.Equal(0f, pickup.GetComponent<tk2dSprite>().color.a);
        }

        static Transform ScrapPrefab(string sprite)
        {
            GameObject go = HostLoop.CreatePrefab(sprite);
            // The prefab and its sprite share one name, which is also the market name that Value
            // is called with.
            go.AddComponent<tk2dSprite>().SetSprite(sprite);
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>();
            j2DScraps scrap = go.AddComponent<j2DScraps>();
            // The collect effect: a burst with its sparkle children.
            GameObject fx = HostLoop.CreatePrefab("CollectFX");
            fx.AddComponent<ParticleSystem>();
            for (int i = 0; i < 2; i++)
            {
                GameKit.Add<ParticleSystem>("Sparkle", fx.transform);
            }
            // The burst's root particle system is the collect effect, and the two sparkles hang
            // under it.
            GameKit.Set(scrap, "collectEffect", fx.GetComponent<ParticleSystem>());
            FightKit.Wire(scrap, slots: 0, live: false);
            return go.transform;
        }

        static FabEgg FabEggPickup(PowerUpType type, Vector3 position)
        {
            // Built switched off and then switched on, so Awake sees its serialized fields.
            GameObject go = new GameObject("FabEgg");
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<tk2dSprite>();
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<jCloudPickup>();
            tk2dSpriteAnimator shine = GameKit.Add<tk2dSpriteAnimator>("Shine", go.transform);
            shine.gameObject.AddComponent<tk2dSprite>();
            GameKit.Add<CameraEventTrigger>("CamEvent", go.transform).camEventName = "FAB EGG";
            FabEgg egg = go.AddComponent<FabEgg>();
            egg.MyType = type;
            GameKit.Set(egg, "animators", new[] { shine });
            GameKit.Set(egg, "slowDownTime", 0.5f);
            go.SetActive(true);
            return egg;
        }

        static jEgg EggPrefab(string type, int slot)
        {
            GameObject go = HostLoop.CreatePrefab("Egg");
            go.AddComponent<tk2dSprite>();
            go.AddComponent<BoxCollider>().isTrigger = true;
            jEgg egg = go.AddComponent<jEgg>();
            // eggType is the key for the market, the save and the inventory lookup; eggNum is the
            // HUD slot the egg fills.
            egg.eggType = type;
            egg.eggNum = slot;
            return egg;
        }
    }
}
