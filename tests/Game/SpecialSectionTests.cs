using PathologicalGames;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Tests.Game
{
    public class SpecialSectionTests
    {
        class Room
        {
            public PocketSection pocket;
            public WarpToWorld warp;
            public tk2dSprite wall;
            public BoxCollider floor;
            public Transform enter;
        }

        // A pocket section as its prefab holds it: the doorway trigger, the room (sprites, floor,
        // entry point, the warp at its far end).
        static Room PocketRoom(Vector3 doorway, bool startsLocked = false)
        {
            Room room = new Room();
            GameObject go = new GameObject("Pocket Section");
            go.transform.position = doorway;
            BoxCollider door = go.AddComponent<BoxCollider>();
            door.size = Vector3.one * 20f;
            door.isTrigger = true;
            Transform parent = new GameObject("Room").transform;
            parent.SetParent(go.transform, false);
            room.wall = GameKit.Add<tk2dSprite>("Wall", parent);
            room.floor = GameKit.Add<BoxCollider>("Floor", parent);
            room.enter = new GameObject("Enter").transform;
            room.enter.SetParent(parent, false);
            room.enter.localPosition = new Vector3(-100f, 40f, 0f);
            BoxCollider warpZone = GameKit.Add<BoxCollider>("Warp", parent);
            warpZone.transform.localPosition = new Vector3(400f, 0f, 0f);
            warpZone.size = Vector3.one * 20f;
            warpZone.isTrigger = true;
            room.warp = warpZone.gameObject.AddComponent<WarpToWorld>();
            room.pocket = go.AddComponent<PocketSection>();
            GameKit.Set(room.pocket, "startsLocked", startsLocked);
            GameKit.Set(room.pocket, "pocketSectionParent", parent);
            GameKit.Set(room.pocket, "pocketSectionSprites", new[] { room.wall });
            GameKit.Set(room.pocket, "playerEnterTrans", room.enter);
            GameKit.Set(room.pocket, "pocketSectionColliders", new[] { room.floor });
            GameKit.Set(room.pocket, "entranceCaveTriggers", new BoxCollider[0]);
            return room;
        }

        // The main loader's run pieces a pocket section reaches: loading, UI, player, camera, music
        // and the background manager.
        static jCharInterface RunScene(AudioMixer mixer)
        {
            SetPieceKit.Loading(1);
            SetPieceKit.UI();
            SetPieceKit.Camera(new Vector3(0f, 0f, -100f));
            SoundSettings sound = ScriptableObject.CreateInstance<SoundSettings>();
            sound.sfxBreakBlocks = new SoundSettings.SFX(new AudioClip { name = "Break Blocks", length = 1f });
            SetPieceKit.Music(mixer, sound);
            GameKit.Add<jBGManager>("BG Manager");
            return SetPieceKit.Player(Vector3.zero);
        }

        // G24
        [Fact]
        public void From_a_block_cave_the_player_enters_the_pocket_section_in_slowed_time()
        {
            GameKit.Reset();
            AudioMixer mixer = new AudioMixer();
            jCharInterface player = null;
            Room room = null;
            BoxCollider roof = null;
            GameKit.LoadScene(() =>
            {
                player = RunScene(mixer);
                room = PocketRoom(new Vector3(50f, 0f, 0f));
                roof = GameKit.Add<BoxCollider>("Roof");
                roof.tag = "Roof";
                roof.transform.position = new Vector3(3000f, 0f, 0f);
            });
            Assert.Equal(0f, room.wall.color.a);
            Assert.False(room.floor.enabled);

            player.movement.inBlockCave = true;
            player.transform.position = new Vector3(50f, 0f, 0f);
            HostLoop.RunSeconds(4f);

            Assert.Equal(0.9f, Time.timeScale, 3);
            Assert.Equal(1f, room.wall.color.a, 2);
            Assert.Equal(room.enter.position, player.transform.position);
            Assert.True(player.movement.inPocketSection);
            Assert.True(room.floor.enabled);
            Assert.False(roof.enabled);
            Assert.False(room.pocket.GetComponent<BoxCollider>().enabled);
            Assert.True(CameraManager.instance.totalCamFreeze);
            Assert.Equal("pocketSectionSnapshot", mixer.HostSnapshot.name);
            Assert.Equal(jUIControl.PauseMode.PauseDisabled, jUIControl.m_Instance.pauseMode);
            Assert.False(player._rigidbody.isKinematic);

            // The warp at the room's end, touched once, brings back normal time and the camera.
            player.transform.position = room.warp.transform.position;
            HostLoop.RunSeconds(2f);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(player.movement.inPocketSection);
            Assert.False(CameraManager.instance.totalCamFreeze);
            Assert.Equal("neutralSnapshot", mixer.HostSnapshot.name);
            Assert.Null(HostLoop.LastException);
        }

        [Fact]
        public void A_pocket_section_lets_in_only_a_player_in_a_block_cave_once_it_is_unlocked()
        {
            GameKit.Reset();
            jCharInterface player = null;
            Room room = null;
            GameKit.LoadScene(() =>
            {
                player = RunScene(new AudioMixer());
                room = PocketRoom(new Vector3(50f, 0f, 0f), startsLocked: true);
            });
            Vector3 doorway = new Vector3(50f, 0f, 0f);

            player.transform.position = doorway;
            player.movement.inBlockCave = true;
            HostLoop.RunSeconds(2f);
            Assert.Equal(0f, room.wall.color.a);

            // The gate's key (or Bernice) unlocks it; entering outside a block cave still does nothing.
            room.pocket.locked = false;
            player.movement.inBlockCave = false;
            player.transform.position = Vector3.zero;
            HostLoop.Run(2);
            player.transform.position = doorway;
            HostLoop.RunSeconds(2f);
            Assert.Equal(0f, room.wall.color.a);
            Assert.Equal(1f, Time.timeScale);

            player.movement.inBlockCave = true;
            player.transform.position = Vector3.zero;
            HostLoop.Run(2);
            player.transform.position = doorway;
            HostLoop.RunSeconds(3f);
            Assert.True(player.movement.inPocketSection);
        }

        [Fact]
        public void Passing_a_block_cave_entrance_turns_its_inside_colliders_on_and_the_exit_turns_them_off()
        {
            GameKit.Reset();
            jCharInterface player = null;
            BoxCollider inside = null;
            GameKit.LoadScene(() =>
            {
                player = SetPieceKit.Player(Vector3.zero);
                BlockCavePlatform platform = GameKit.Add<BlockCavePlatform>("Block Cave");
                inside = GameKit.Add<BoxCollider>("Inside Floor", platform.transform);
                inside.transform.position = new Vector3(0f, -500f, 0f);
                GameKit.Set(platform, "colliders", new[] { inside });
                foreach (string field in new[] { "deepBGs", "BGs", "insidePlats", "FGs", "topPlats", "FG2F", "topPlats2F" })
                {
                    GameKit.Set(platform, field, new Transform[0]);
                }
                GameKit.Set(platform, "shadowBoxes", new MeshRenderer[0]);
                GameKit.Set(platform, "shadowBoxes2F", new MeshRenderer[0]);
                BoxCollider entrance = GameKit.Add<BoxCollider>("Entrance", platform.transform);
                entrance.transform.position = new Vector3(100f, 0f, 0f);
                entrance.isTrigger = true;
                entrance.gameObject.AddComponent<BlockCaveEntrance>();
                BoxCollider exit = GameKit.Add<BoxCollider>("Exit", platform.transform);
                exit.tag = "PlatCaveExit";
                exit.transform.position = new Vector3(300f, 0f, 0f);
                exit.isTrigger = true;
                exit.gameObject.AddComponent<BlockCaveEntrance>();
            });
            Assert.False(inside.enabled);

            player.transform.position = new Vector3(100f, 0f, 0f);
            HostLoop.Run(2);
            Assert.True(inside.enabled);

            player.transform.position = new Vector3(300f, 0f, 0f);
            HostLoop.Run(2);
            Assert.False(inside.enabled);
            Assert.Null(HostLoop.LastException);
        }

        [Fact]
        public void A_cookie_big_player_breaks_a_cave_block_and_the_platform_fractures()
        {
            GameKit.Reset();
            AudioMixer mixer = new AudioMixer();
            jCharInterface player = null;
            BoxCollider inside = null;
            tk2dSprite shadow = null;
            BlockPlatformBlock block = null;
            GameKit.LoadScene(() =>
            {
                player = RunScene(mixer);
                GameKit.Add<jUIPowerUpManager>("PowerUp HUD");
                BlockCavePlatform platform = GameKit.Add<BlockCavePlatform>("Block Cave");
                GameKit.Set(platform, "defractured", true);
                inside = GameKit.Add<BoxCollider>("Inside Floor", platform.transform);
                GameKit.Set(platform, "colliders", new[] { inside });
                foreach (string field in new[] { "deepBGs", "BGs", "insidePlats", "FGs", "topPlats", "FG2F", "topPlats2F" })
                {
                    GameKit.Set(platform, field, new Transform[0]);
                }
                shadow = GameKit.Add<tk2dSprite>("Shadow", platform.transform);
                GameKit.Set(platform, "shadowBoxes", new[] { shadow.GetComponent<MeshRenderer>() });
                GameKit.Set(platform, "shadowBoxes2F", new MeshRenderer[0]);
                BoxCollider blockBox = GameKit.Add<BoxCollider>("Block", platform.transform);
                blockBox.transform.position = new Vector3(200f, 0f, 0f);
                blockBox.isTrigger = true;
                block = blockBox.gameObject.AddComponent<BlockPlatformBlock>();
                GameKit.Set(block, "killScrapPrefabs", new Transform[0]);
            });
            // The player is inside the cave: its entrance switched the inside colliders on.
            inside.GetComponentInParent<BlockCavePlatform>().PlayerEnterColliderSwitch();
            GameKit.Add<BoxCollider>("Smash Box", player.transform);

            // Too small to break it: the block stays.
            player.transform.position = new Vector3(200f, 0f, 0f);
            HostLoop.Run(2);
            Assert.True(block.gameObject.activeSelf);

            player.transform.position = Vector3.zero;
            HostLoop.Run(2);
            player.movement.canBreakBlocks = true;
            player.transform.position = new Vector3(200f, 0f, 0f);
            HostLoop.RunSeconds(0.5f);
            Assert.False(block.gameObject.activeSelf);
            Assert.False(inside.enabled);
            Assert.Equal(0f, shadow.color.a, 2);
            Assert.True(jMusic.m_instance.transform.Find("miscOneShotsSource").GetComponent<AudioSource>().isPlaying);
            Assert.Null(HostLoop.LastException);
        }

        [Fact]
        public void Without_the_city_key_the_earthnight_gate_stays_shut_and_its_camera_zone_is_off()
        {
            GameKit.Reset();
            SpawnPool pool = null;
            jCharInterface player = null;
            GameObject gatePrefab = HostLoop.CreatePrefab("EarthNight Gate");
            gatePrefab.AddComponent<AudioSource>();
            BoxCollider gateZone = gatePrefab.AddComponent<BoxCollider>();
            gateZone.size = Vector3.one * 20f;
            gateZone.isTrigger = true;
            EarthnightGate prefabGate = gatePrefab.AddComponent<EarthnightGate>();
            foreach (string field in new[] { "underTransform", "doorMoveTransform", "doorShakeTransform", "ballTransform" })
            {
                GameKit.Set(prefabGate, field, GameKit.Add<Transform>(field, gatePrefab.transform));
            }
            foreach (string field in new[] { "particlesTop", "particlesBottom", "particlesInitialOpen" })
            {
                GameKit.Set(prefabGate, field, GameKit.Add<ParticleSystem>(field, gatePrefab.transform));
            }
            GameKit.Set(prefabGate, "blockCaveEntrance", GameKit.Add<BoxCollider>("Block Cave Entrance", gatePrefab.transform));
            BoxCollider camZone = GameKit.Add<BoxCollider>("Cam Zone", gatePrefab.transform);
            camZone.isTrigger = true;
            GameKit.Set(prefabGate, "camEventTrig", camZone.gameObject.AddComponent<CameraEventTrigger>());
            GameKit.Set(prefabGate, "distToZoom", camZone.gameObject.AddComponent<DistanceToZoom>());
            GameKit.LoadScene(() =>
            {
                Program.BuildBootScene();
                SetPieceKit.UI();
                SetPieceKit.Camera(new Vector3(0f, 0f, -100f));
                player = SetPieceKit.Player(new Vector3(-1000f, 0f, 0f));
                GameKit.Add<jUIPowerUpManager>("PowerUp HUD");
                GameKit.Set(GameKit.Add<jPowerUpManager>("PowerUp Manager"), "pickupSFX", new System.Collections.Generic.List<jPowerUpManager.PowerupSFX>());
                pool = GameKit.Add<SpawnPool>("World-5");
            });
            LoadingManager.instance.currentWorld = 5;

            EarthnightGate gate = pool.Spawn(prefabGate, new Vector3(200f, 0f, 0f), Quaternion.identity);
            CameraEventTrigger trigger = gate.GetComponentInChildren<CameraEventTrigger>();
            Assert.False(trigger.enabled);
            Assert.False(trigger.GetComponent<BoxCollider>().enabled);
            Assert.True(trigger.GetComponent<DistanceToZoom>().turnedOff);

            player.transform.position = new Vector3(200f, 0f, 0f);
            HostLoop.RunSeconds(3f);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(gate.transform.Find("Block Cave Entrance").GetComponent<BoxCollider>().enabled);
            Assert.False(gate.GetComponent<AudioSource>().isPlaying);
            Assert.Null(HostLoop.LastException);
        }

        [Fact]
        public void A_spawned_cave_holds_its_camera_event_until_the_cave_ender_and_then_despawns()
        {
            GameKit.Reset();
            AudioMixer mixer = new AudioMixer();
            SpawnPool pool = null;
            GameObject cavePrefab = HostLoop.CreatePrefab("Chemo Cave");
            jCave prefabCave = cavePrefab.AddComponent<jCave>();
            prefabCave.Background = GameKit.Add<tk2dTiledSprite>("Background", cavePrefab.transform);
            prefabCave.CeilingBG = GameKit.Add<tk2dTiledSprite>("Ceiling BG", cavePrefab.transform);
            prefabCave.CeilingFG = GameKit.Add<tk2dTiledSprite>("Ceiling FG", cavePrefab.transform);
            prefabCave.EndPiece = new GameObject("End Piece");
            prefabCave.EndPiece.transform.SetParent(cavePrefab.transform, false);
            GameKit.LoadScene(() =>
            {
                RunScene(mixer);
                jSpawnMangager spawner = GameKit.Add<jSpawnMangager>("SpawnManager");
                spawner.LevelName = "World-3";
                spawner.enabled = false;
                pool = GameKit.Add<SpawnPool>("World-3");
            });

            jCave cave = pool.Spawn(prefabCave, new Vector3(500f, 0f, 0f), Quaternion.identity);
            HostLoop.RunSeconds(5f);
            Assert.True(CameraManager.instance.CameraEventExists("CAVE"));
            Assert.Equal(-350f, CameraManager.instance.zoomOut);
            Assert.True(mixer.GetFloat("Reverb", out float reverb));
            Assert.Equal(-6f, reverb, 2);
            Assert.False(cave.EndPiece.activeSelf);

            CameraManager.instance.transform.position = new Vector3(600f, 0f, -100f);
            HostLoop.Run(1);
            Assert.Equal(1800f + 100f * 5.9f, cave.Background.dimensions.x, 1);

            jCharInterface.instance.TriggerCaveEnder();
            Assert.True(cave.EndPiece.activeSelf);
            HostLoop.RunSeconds(5.1f);
            Assert.False(CameraManager.instance.CameraEventExists("CAVE"));
            Assert.True(CameraManager.instance.CameraEventExists("FAKE MEECH CAM"));
            HostLoop.RunSeconds(10.1f);
            Assert.False(CameraManager.instance.CameraEventExists("FAKE MEECH CAM"));
            Assert.False(cave.gameObject.activeSelf);
            Assert.Null(HostLoop.LastException);
        }

        [Fact]
        public void A_skydive_dragon_layer_despawns_when_left_above_the_player_or_faded_out()
        {
            GameKit.Reset();
            SpawnPool pool = null;
            GameObject layerPrefab = HostLoop.CreatePrefab("TopDown Layer");
            jTopDown3D prefabLayer = layerPrefab.AddComponent<jTopDown3D>();
            prefabLayer.DragonsInPool = new[] { new jTopDown3D.Drag3D { myRenderer = GameKit.Add<MeshRenderer>("Dragon", layerPrefab.transform) } };
            GameKit.LoadScene(() =>
            {
                SetPieceKit.Loading(1);
                SetPieceKit.Player(Vector3.zero);
                jSpawnMangager spawner = GameKit.Add<jSpawnMangager>("SpawnManager");
                spawner.LevelName = "World-1";
                spawner.enabled = false;
                pool = GameKit.Add<SpawnPool>("World-1");
            });

            jTopDown3D high = pool.Spawn(prefabLayer, new Vector3(0f, -300f, 0f), Quaternion.identity);
            HostLoop.Run(2);
            Assert.True(high.gameObject.activeSelf);
            high.transform.position = new Vector3(0f, 401f, 0f);
            HostLoop.Run(1);
            Assert.False(high.gameObject.activeSelf);

            // A layer with no transparent shader still despawns after its fade time.
            jTopDown3D faded = pool.Spawn(prefabLayer, new Vector3(0f, -300f, 0f), Quaternion.identity);
            faded.FadeOut();
            HostLoop.RunSeconds(1f);
            Assert.True(faded.gameObject.activeSelf);
            HostLoop.RunSeconds(1.1f);
            Assert.False(faded.gameObject.activeSelf);
        }
    }
}
