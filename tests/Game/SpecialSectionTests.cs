/*
 * Builds the special run pieces by hand and checks how they behave: pocket sections entered from
 * block caves, block-cave colliders and breakable blocks, the city gate and the Bernice portal
 * that unlock pocket sections with a held power-up, a spawned cave's camera event, and the
 * skydive's pooled dragon layers. Helpers assemble what each prefab would hold: PocketRoom builds
 * a room, GatePrefab a gate, RunScene and PowerUpScene the managers around them, and
 * SkydiveLayerScene the skydive. Each test loads its scene, moves the player into triggers and
 * runs the host loop for fixed seconds before asserting.
 */
using System.Linq;
using PathologicalGames;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using Xunit;

namespace Tests.Game
{
    public class SpecialSectionTests : GameTest
    {
        /// <summary>
        /// Holds the parts of one pocket room that the tests assert on.
        /// </summary>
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
        static Room PocketRoom(Vector3 doorway, bool startsLocked = false, Transform owner = null)
        {
            Room room = new Room();
            // The section object sits at the doorway, its 20-unit trigger is the way in, and the
            // room's parts are children of Room under it.
            GameObject go = GameKit.Child("Pocket Section", owner);
            go.transform.position = doorway;
            BoxCollider door = go.AddComponent<BoxCollider>();
            door.size = Vector3.one * 20f;
            door.isTrigger = true;
            Transform parent = GameKit.Child("Room", go.transform).transform;
            room.wall = GameKit.Add<tk2dSprite>("Wall", parent);
            room.floor = GameKit.Add<BoxCollider>("Floor", parent);
            room.enter = GameKit.Child("Enter", parent).transform;
            // The entry point is 100 left of and 40 above the doorway, and the warp sits 400
            // right, at the room's far end.
            room.enter.localPosition = new Vector3(-100f, 40f, 0f);
            BoxCollider warpZone = GameKit.Add<BoxCollider>("Warp", parent);
            warpZone.transform.localPosition = new Vector3(400f, 0f, 0f);
            warpZone.size = Vector3.one * 20f;
            warpZone.isTrigger = true;
            room.warp = warpZone.gameObject.AddComponent<WarpToWorld>();
            room.pocket = go.AddComponent<PocketSection>();
            // Fields are wired by name: one wall sprite, one floor collider, the entry point and
            // no entrance cave triggers.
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
            // Sets up world-1 loading, the UI, a camera 100 back from the origin, music with a
            // break-blocks sound, a background manager, and the player at the origin, which is
            // returned.
            SetPieceKit.Loading(1);
            SetPieceKit.UI();
            SetPieceKit.Camera(new Vector3(0f, 0f, -100f));
            SoundSettings sound = ScriptableObject.CreateInstance<SoundSettings>();
            // The break-blocks clip is the one-shot the cookie test hears.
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
                // The doorway is 50 right of the player, and the Roof-tagged collider stands 3000
                // away from the room.
                room = PocketRoom(new Vector3(50f, 0f, 0f));
                roof = GameKit.Add<BoxCollider>("Roof");
                roof.tag = "Roof";
                roof.transform.position = new Vector3(3000f, 0f, 0f);
            });
            // Before entry the room is invisible and its floor is off.
            Assert.Equal(0f, room.wall.color.a);
            Assert.False(room.floor.enabled);

            // Entry needs inBlockCave set and the player standing in the doorway trigger.
            player.movement.inBlockCave = true;
            player.transform.position = new Vector3(50f, 0f, 0f);
            HostLoop.RunSeconds(4f);

            // In the room: time slows to 0.9 and the wall is fully shown. The player stands on the
            // entry point with its rigidbody still physical, and the floor is on. The doorway
            // trigger is off, and so is the Roof-tagged collider even though it lies 3000 away.
            // The camera is frozen, the mixer is on the pocket-section snapshot, and pausing is
            // disabled.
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

            // The warp at the room's end brings back normal time, the camera and the run.
            player.transform.position = room.warp.transform.position;
            HostLoop.RunSeconds(2f);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(player.movement.inPocketSection);
            Assert.False(CameraManager.instance.totalCamFreeze);
            Assert.Equal("neutralSnapshot", mixer.HostSnapshot.name);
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

            // While locked, standing in the doorway in a block cave changes nothing.
            player.transform.position = doorway;
            player.movement.inBlockCave = true;
            HostLoop.RunSeconds(2f);
            Assert.Equal(0f, room.wall.color.a);

            // The gate's key (or Bernice) unlocks it; entering outside a block cave still does nothing.
            room.pocket.locked = false;
            player.movement.inBlockCave = false;
            // Stepping out for two frames and back in gives the trigger a fresh entry each time it
            // is tested.
            player.transform.position = Vector3.zero;
            HostLoop.Run(2);
            player.transform.position = doorway;
            HostLoop.RunSeconds(2f);
            Assert.Equal(0f, room.wall.color.a);
            Assert.Equal(1f, Time.timeScale);

            // Only a player that is both in a block cave and facing an unlocked section gets in.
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
                // The inside floor sits 500 below, the entrance trigger is at x 100, and the exit
                // trigger at x 300 is tagged PlatCaveExit with exitSortDelay set.
                inside.transform.position = new Vector3(0f, -500f, 0f);
                GameKit.Set(platform, "colliders", new[] { inside });
                BoxCollider entrance = GameKit.Add<BoxCollider>("Entrance", platform.transform);
                entrance.transform.position = new Vector3(100f, 0f, 0f);
                entrance.isTrigger = true;
                entrance.gameObject.AddComponent<BlockCaveEntrance>();
                BoxCollider exit = GameKit.Add<BoxCollider>("Exit", platform.transform);
                exit.tag = "PlatCaveExit";
                exit.transform.position = new Vector3(300f, 0f, 0f);
                exit.isTrigger = true;
                GameKit.Set(exit.gameObject.AddComponent<BlockCaveEntrance>(), "exitSortDelay", true);
            });
            Assert.False(inside.enabled);
            SortingGroup sorting = player.GetComponent<SortingGroup>();

            player.transform.position = new Vector3(100f, 0f, 0f);
            HostLoop.Run(2);
            // The entrance turns the inside colliders on within two frames.
            Assert.True(inside.enabled);
            // EnterCave puts the player's sorting group on Platforms.
            player.movement.EnterCave();
            Assert.Equal("Platforms", sorting.sortingLayerName);

            player.transform.position = new Vector3(300f, 0f, 0f);
            HostLoop.Run(2);
            // At the exit the colliders go off at once while the sorting layer stays Platforms;
            // once the player is away and 1.1 seconds pass, it is back on Player.
            Assert.False(inside.enabled);
            Assert.Equal("Platforms", sorting.sortingLayerName);
            player.transform.position = new Vector3(600f, 0f, 0f);
            HostLoop.RunSeconds(1.1f);
            Assert.Equal("Player", sorting.sortingLayerName);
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
                // The platform is marked defractured, its inside floor and one shadow renderer are
                // wired, and a block trigger stands 200 right.
                GameKit.Set(platform, "defractured", true);
                inside = GameKit.Add<BoxCollider>("Inside Floor", platform.transform);
                GameKit.Set(platform, "colliders", new[] { inside });
                shadow = GameKit.Add<tk2dSprite>("Shadow", platform.transform);
                GameKit.Set(platform, "shadowBoxes", new[] { shadow.GetComponent<MeshRenderer>() });
                BoxCollider blockBox = GameKit.Add<BoxCollider>("Block", platform.transform);
                blockBox.transform.position = new Vector3(200f, 0f, 0f);
                blockBox.isTrigger = true;
                block = blockBox.gameObject.AddComponent<BlockPlatformBlock>();
            });
            // The player is inside the cave: its entrance switched the inside colliders on.
            inside.GetComponentInParent<BlockCavePlatform>().PlayerEnterColliderSwitch();
            // The player gets a Smash Box collider as a child before it meets the block.
            GameKit.Add<BoxCollider>("Smash Box", player.transform);

            // Too small to break it: the block stays.
            player.transform.position = new Vector3(200f, 0f, 0f);
            HostLoop.Run(2);
            Assert.True(block.gameObject.activeSelf);

            player.transform.position = Vector3.zero;
            HostLoop.Run(2);
            // With canBreakBlocks now set, stepping away and back makes the block trigger fire
            // again.
            player.movement.canBreakBlocks = true;
            player.transform.position = new Vector3(200f, 0f, 0f);
            HostLoop.RunSeconds(0.5f);
            // Within half a second the block is gone, the inside colliders are off, the shadow has
            // faded to alpha 0, and the music's one-shot source is playing.
            Assert.False(block.gameObject.activeSelf);
            Assert.False(inside.enabled);
            Assert.Equal(0f, shadow.color.a, 2);
            Assert.True(jMusic.m_instance.transform.Find("miscOneShotsSource").GetComponent<AudioSource>().isPlaying);
        }

        // A city gate (EarthnightGate) as its stage prefab holds it: shaking door parts, particles, the cave
        // entrance it opens, its camera zone (named for the event the gate removes) and the pocket section behind it.
        static EarthnightGate GatePrefab()
        {
            // The gate object's own 20-unit trigger is where the player meets it, and its
            // AudioSource carries a 20-second rumble.
            GameObject gatePrefab = HostLoop.CreatePrefab("Gate");
            gatePrefab.AddComponent<AudioSource>().clip = new AudioClip { name = "Gate Rumble", length = 20f };
            BoxCollider gateZone = gatePrefab.AddComponent<BoxCollider>();
            gateZone.size = Vector3.one * 20f;
            gateZone.isTrigger = true;
            EarthnightGate gate = gatePrefab.AddComponent<EarthnightGate>();
            // The four transforms and three particle systems the gate drives are plain children.
            foreach (string field in new[] { "underTransform", "doorMoveTransform", "doorShakeTransform", "ballTransform" })
            {
                GameKit.Set(gate, field, new GameObject(field) { transform = { parent = gatePrefab.transform } }.transform);
            }
            foreach (string field in new[] { "particlesTop", "particlesBottom", "particlesInitialOpen" })
            {
                GameKit.Set(gate, field, GameKit.Add<ParticleSystem>(field, gatePrefab.transform));
            }
            GameKit.Set(gate, "blockCaveEntrance", GameKit.Add<BoxCollider>("Block Cave Entrance", gatePrefab.transform));
            BoxCollider camZone = GameKit.Add<BoxCollider>("Cam Zone", gatePrefab.transform);
            camZone.isTrigger = true;
            CameraEventTrigger camTrigger = camZone.gameObject.AddComponent<CameraEventTrigger>();
            // The camera zone's event name is the one the city key test sees added and then
            // removed.
            camTrigger.camEventName = "EARTHNIGHT GATE";
            GameKit.Set(gate, "camEventTrig", camTrigger);
            GameKit.Set(gate, "distToZoom", camZone.gameObject.AddComponent<DistanceToZoom>());
            // A locked pocket room is parented under the gate, with its doorway at x 600.
            GameKit.Set(gate, "pocketSection", PocketRoom(new Vector3(600f, 0f, 0f), true, gatePrefab.transform).pocket);
            return gate;
        }

        // The run with the power-up manager and its HUD, holding the power-up given (picked up).
        static SpawnPool PowerUpScene(PowerUpType? held)
        {
            SpawnPool pool = null;
            GameKit.LoadScene(() =>
            {
                // Sets up the boot scene, UI, camera and music with one pickup sound, and puts the
                // player at x -1000, away from anything spawned at 200. The HUD and a manager
                // follow, listing only CITY_KEY and FABERGE_COMPLETE, both UPGRADED with 30
                // seconds of time.
                Program.BuildBootScene();
                SetPieceKit.UI();
                SetPieceKit.Camera(new Vector3(0f, 0f, -100f));
                SoundSettings sound = ScriptableObject.CreateInstance<SoundSettings>();
                sound.sfxPowerups = new[] { new SoundSettings.SFX(new AudioClip { name = "Pickup", length = 1f }) };
                SetPieceKit.Music(new AudioMixer(), sound);
                SetPieceKit.Player(new Vector3(-1000f, 0f, 0f));
                FightKit.PowerUpHud("PowerUp HUD");
                jPowerUpManager powerups = GameKit.Add<jPowerUpManager>("PowerUp Manager");
                powerups.PowerUpList = new[] { PowerUpType.CITY_KEY, PowerUpType.FABERGE_COMPLETE }.Select(type => new jPowerUpManager.PowerUpItem { PowerUpType = type, ItemLevel = jPowerUpManager.PowerUpItem.UpgradeTier.UPGRADED, PowerupTime = 30f }).ToArray();
                // The pool is named World-5, the same world set below.
                pool = GameKit.Add<SpawnPool>("World-5");
            });
            // currentWorld is set after the scene loads and before any power-up is given.
            LoadingManager.instance.currentWorld = 5;
            if (held.HasValue)
            {
                // A null held leaves no power-up active.
                jPowerUpManager.instance.SetPowerUp(held.Value, true);
            }
            return pool;
        }

        [Fact]
        public void The_city_key_opens_the_gate_in_stopped_time_and_unlocks_its_pocket_section()
        {
            GameKit.Reset();
            SpawnPool pool = PowerUpScene(PowerUpType.CITY_KEY);
            // The gate is spawned through the pool at x 200, 1200 right of the player.
            EarthnightGate gate = pool.Spawn(GatePrefab(), new Vector3(200f, 0f, 0f), Quaternion.identity);
            PocketSection pocket = gate.GetComponentInChildren<PocketSection>();
            // Before the key is used the pocket is locked, and with the key held the camera
            // trigger is on.
            Assert.True(pocket.locked);
            Assert.True(gate.GetComponentInChildren<CameraEventTrigger>().enabled);

            jCharInterface.instance.transform.position = new Vector3(200f, 0f, 0f);
            // Three seconds in: time is stopped at 0, the gate's camera event is added, the
            // player's block collisions are BlockAll, and the rumble is playing.
            HostLoop.RunSeconds(3f);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(CameraManager.instance.CameraEventExists("EARTHNIGHT GATE"));
            Assert.Equal(BlockCollisionsType.BlockAll, jCharInterface.instance.blockCollisionsType);
            Assert.True(gate.GetComponent<AudioSource>().isPlaying);

            // Nine more seconds, 12 in all: time is back to 1 and the pocket is unlocked. The
            // camera event is gone, the cave entrance collider is on, and the door is back at its
            // local origin. Collisions are cleared, pausing is allowed, and the key is no longer
            // active.
            HostLoop.RunSeconds(9f);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(pocket.locked);
            Assert.False(CameraManager.instance.CameraEventExists("EARTHNIGHT GATE"));
            Assert.True(gate.transform.Find("Block Cave Entrance").GetComponent<BoxCollider>().enabled);
            Assert.Equal(Vector3.zero, gate.transform.Find("doorMoveTransform").localPosition);
            Assert.Equal(BlockCollisionsType.None, jCharInterface.instance.blockCollisionsType);
            Assert.Equal(jUIControl.PauseMode.PauseEnabled, jUIControl.m_Instance.pauseMode);
            Assert.False(jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.CITY_KEY));
        }

        [Fact]
        public void Without_the_city_key_the_gate_stays_shut_and_its_camera_zone_is_off()
        {
            GameKit.Reset();
            SpawnPool pool = PowerUpScene(null);
            EarthnightGate gate = pool.Spawn(GatePrefab(), new Vector3(200f, 0f, 0f), Quaternion.identity);
            CameraEventTrigger trigger = gate.GetComponentInChildren<CameraEventTrigger>();
            // Without the key, the camera trigger, its collider and its zoom are all off from the
            // spawn.
            Assert.False(trigger.enabled);
            Assert.False(trigger.GetComponent<BoxCollider>().enabled);
            Assert.True(trigger.GetComponent<DistanceToZoom>().turnedOff);

            jCharInterface.instance.transform.position = new Vector3(200f, 0f, 0f);
            HostLoop.RunSeconds(3f);
            // Standing in the gate changes nothing: time runs, the entrance stays off and there is
            // no rumble.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(gate.transform.Find("Block Cave Entrance").GetComponent<BoxCollider>().enabled);
            Assert.False(gate.GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void With_the_complete_faberge_egg_bernice_sings_open_the_portal_to_the_pocket_section()
        {
            GameKit.Reset();
            // The Bernice prefab is built here: a 20-unit trigger with a 20-second song, three
            // animated figures, body and arm animators, a locked pocket room, a cave entrance and
            // a camera zone.
            GameObject berniePrefab = HostLoop.CreatePrefab("Bernice");
            berniePrefab.AddComponent<AudioSource>().clip = new AudioClip { name = "Bernice Song", length = 20f };
            BoxCollider zone = berniePrefab.AddComponent<BoxCollider>();
            zone.size = Vector3.one * 20f;
            zone.isTrigger = true;
            Bernice prefab = berniePrefab.AddComponent<Bernice>();
            foreach (string field in new[] { "fabDudeA", "fabDudeB", "fabDudeC" })
            {
                tk2dSpriteAnimator dude = GameKit.Add<tk2dSpriteAnimator>(field, berniePrefab.transform);
                dude.gameObject.AddComponent<tk2dSprite>();
                GameKit.Set(prefab, field, dude.gameObject);
            }
            foreach (string field in new[] { "berniceAnimator", "topArmAnimator" })
            {
                tk2dSpriteAnimator animator = GameKit.Add<tk2dSpriteAnimator>(field, berniePrefab.transform);
                animator.gameObject.AddComponent<tk2dSprite>();
                GameKit.Set(prefab, field, animator);
            }
            GameKit.Set(prefab, "pocketSection", PocketRoom(new Vector3(600f, 0f, 0f), true, berniePrefab.transform).pocket);
            GameKit.Set(prefab, "blockCaveEntrance", GameKit.Add<BoxCollider>("Block Cave Entrance", berniePrefab.transform));
            BoxCollider camZone = GameKit.Add<BoxCollider>("Cam Zone", berniePrefab.transform);
            GameKit.Set(prefab, "camEventTrig", camZone.gameObject.AddComponent<CameraEventTrigger>());
            GameKit.Set(prefab, "distToZoom", camZone.gameObject.AddComponent<DistanceToZoom>());
            // The scene is loaded after the prefab exists, with FABERGE_COMPLETE held.
            SpawnPool pool = PowerUpScene(PowerUpType.FABERGE_COMPLETE);
            // jMusic's mixer is a private field, so it is read by reflection to check the LEVEL
            // MUSIC fader.
            AudioMixer mixer = (AudioMixer)typeof(jMusic).GetField("mixer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(jMusic.m_instance);

            Bernice bernice = pool.Spawn(prefab, new Vector3(200f, 0f, 0f), Quaternion.identity);
            PocketSection pocket = bernice.GetComponentInChildren<PocketSection>();
            Assert.True(pocket.locked);
            // Spawning raises TempKill.additionalKillDist to 300, and the despawn at the end puts
            // it back to 0.
            Assert.Equal(300f, TempKill.additionalKillDist);
            // The player runs up on the ground, as its ground ray last saw it.
            BoxCollider ground = GameKit.Add<BoxCollider>("Ground");
            ground.transform.position = new Vector3(200f, -30f, 0f);
            ground.size = new Vector3(1000f, 10f, 10f);
            jCharInterface.instance.transform.position = new Vector3(200f, 0f, 0f);
            // The ray from y 0 goes down at most 600 on every layer and meets the top of the
            // ground box at y -25; that hit is stored in the movement's HitPosition.
            Assert.True(Physics.Raycast(jCharInterface.instance.transform.position, Vector3.down, out RaycastHit hit, 600f, ~0));
            GameKit.Set(jCharInterface.instance.movement, "HitPosition", hit);
            HostLoop.RunSeconds(3f);
            // Three seconds in: time is stopped, the song is playing, level music is faded to
            // FADER_MIN, and the save is marked as having seen Bernice.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(bernice.GetComponent<AudioSource>().isPlaying);
            Assert.True(mixer.GetFloat("LEVEL MUSIC", out float level));
            Assert.Equal(jMusic.FADER_MIN, level);
            Assert.True(SavedGameManager.instance.GetHasSeenBernice());

            // Eight more seconds, 11 in all: time is back to 1, and the pocket is unlocked with
            // its entrance collider on.
            HostLoop.RunSeconds(8f);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(pocket.locked);
            Assert.True(bernice.transform.Find("Block Cave Entrance").GetComponent<BoxCollider>().enabled);

            // Six more, 17 in all: the idle animation plays, the level music fader is back at 0,
            // and the egg is no longer active.
            HostLoop.RunSeconds(6f);
            Assert.True(bernice.transform.Find("berniceAnimator").GetComponent<tk2dSpriteAnimator>().IsPlaying("PortalLadyIdle"));
            Assert.True(mixer.GetFloat("LEVEL MUSIC", out level));
            Assert.Equal(0f, level);
            Assert.False(jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.FABERGE_COMPLETE));
            pool.Despawn(bernice.transform);
            Assert.Equal(0f, TempKill.additionalKillDist);
        }

        [Fact]
        public void A_spawned_cave_holds_its_camera_event_until_the_cave_ender_and_then_despawns()
        {
            GameKit.Reset();
            AudioMixer mixer = new AudioMixer();
            SpawnPool pool = null;
            GameObject cavePrefab = HostLoop.CreatePrefab("Chemo Cave");
            jCave prefabCave = cavePrefab.AddComponent<jCave>();
            // The cave prefab's background starts at 1800 by 300, with the ceiling sprites and a
            // hidden-to-be end piece as children.
            prefabCave.Background = GameKit.Add<tk2dTiledSprite>("Background", cavePrefab.transform);
            prefabCave.Background.dimensions = new Vector2(1800f, 300f);
            prefabCave.CeilingBG = GameKit.Add<tk2dTiledSprite>("Ceiling BG", cavePrefab.transform);
            prefabCave.CeilingFG = GameKit.Add<tk2dTiledSprite>("Ceiling FG", cavePrefab.transform);
            prefabCave.EndPiece = new GameObject("End Piece");
            prefabCave.EndPiece.transform.SetParent(cavePrefab.transform, false);
            GameKit.LoadScene(() =>
            {
                RunScene(mixer);
                jSpawnMangager spawner = GameKit.Add<jSpawnMangager>("SpawnManager");
                // The spawn manager is named for World-3 and disabled, and the pool carries the
                // same name.
                spawner.LevelName = "World-3";
                spawner.enabled = false;
                pool = GameKit.Add<SpawnPool>("World-3");
            });

            jCave cave = pool.Spawn(prefabCave, new Vector3(500f, 0f, 0f), Quaternion.identity);
            HostLoop.RunSeconds(5f);
            // After five seconds the CAVE camera event holds a zoom-out of -350, the mixer's
            // Reverb is -6, the end piece is hidden, and the front ceiling is 1800 × 1.533 =
            // 2759.4 wide.
            Assert.True(CameraManager.instance.CameraEventExists("CAVE"));
            Assert.Equal(-350f, CameraManager.instance.zoomOut);
            Assert.True(mixer.GetFloat("Reverb", out float reverb));
            Assert.Equal(-6f, reverb, 2);
            Assert.False(cave.EndPiece.activeSelf);
            Assert.Equal(1800f * 1.533f, cave.CeilingFG.dimensions.x, 1);

            // The camera is moved to x 600, 100 past the cave's x 500, so after a frame the
            // background is 1800 + 100 × 5.9 = 2390 wide.
            CameraManager.instance.transform.position = new Vector3(600f, 0f, -100f);
            HostLoop.Run(1);
            Assert.Equal(1800f + 100f * 5.9f, cave.Background.dimensions.x, 1);

            // The ender shows the end piece at once; 5.1 seconds later CAVE is replaced by FAKE
            // MEECH CAM, and 10.1 more remove that and despawn the cave.
            jCharInterface.instance.TriggerCaveEnder();
            Assert.True(cave.EndPiece.activeSelf);
            HostLoop.RunSeconds(5.1f);
            Assert.False(CameraManager.instance.CameraEventExists("CAVE"));
            Assert.True(CameraManager.instance.CameraEventExists("FAKE MEECH CAM"));
            HostLoop.RunSeconds(10.1f);
            Assert.False(CameraManager.instance.CameraEventExists("FAKE MEECH CAM"));
            Assert.False(cave.gameObject.activeSelf);
        }

        // World 1's skydive: the player falling past the layers the spawn manager pools.
        static void SkydiveLayerScene()
        {
            SetPieceKit.Loading(1);
            SetPieceKit.Player(Vector3.zero);
            jSpawnMangager spawner = GameKit.Add<jSpawnMangager>("SpawnManager");
            spawner.LevelName = "World-1";
            // Disabled, so Unity does not call its Update; its LevelName is set for the pool of
            // the same name.
            spawner.enabled = false;
        }

        [Fact]
        public void A_skydive_dragon_layer_dresses_its_slots_as_random_dragons_with_the_special_one_fourth()
        {
            GameKit.Reset();
            // Diffuse and Transparent are the two shaders the slots move between: Transparent two
            // frames after setup, Diffuse after 2.1 seconds.
            Shader diff = Shader.Find("Diffuse"), trans = Shader.Find("Transparent");
            GameObject layerPrefab = HostLoop.CreatePrefab("TopDown Layer");
            jTopDown3D prefabLayer = layerPrefab.AddComponent<jTopDown3D>();
            prefabLayer.Diff = diff;
            prefabLayer.Trans = trans;
            // Four slots, each a hidden body renderer with a head renderer on a mesh filter child.
            prefabLayer.DragonsInPool = Enumerable.Range(0, 4).Select(i =>
            {
                MeshRenderer body = GameKit.Add<MeshRenderer>("Dragon " + i, layerPrefab.transform);
                MeshRenderer head = GameKit.Add<MeshFilter>("Head " + i, body.transform).gameObject.AddComponent<MeshRenderer>();
                body.enabled = head.enabled = false;
                return new jTopDown3D.Drag3D { myRenderer = body, myHead = head };
            }).ToArray();
            SpawnPool pool = null;
            System.Collections.Generic.List<GameObject> dragons = null;
            GameKit.LoadScene(() =>
            {
                SkydiveLayerScene();
                pool = GameKit.Add<SpawnPool>("World-1");
                // Four candidate dragons with Faberge last, each with a body material named after
                // it, a head mesh and material, and a head offset of 5 along z.
                dragons = new[] { "Dragon1-1", "Dragon1-2", "Dragon1-3", "Faberge" }.Select(name =>
                {
                    jDragComplete dragon = GameKit.Add<jDragComplete>(name);
                    dragon.DragonTexture = new Material(diff) { name = name };
                    dragon.headMesh = new Mesh { name = name + " Head" };
                    dragon.headMaterial = new Material(diff) { name = name + " Head" };
                    dragon.headOffset = new Vector3(0f, 0f, 5f);
                    return dragon.gameObject;
                }).ToList();
            });

            jTopDown3D layer = pool.Spawn(prefabLayer, Vector3.zero, Quaternion.identity);
            // SetupPoolSC dresses every slot from the list.
            layer.SetupPoolSC(dragons, true, true);
            HostLoop.Run(2);
            for (int i = 0; i < 4; i++)
            {
                jTopDown3D.Drag3D slot = layer.DragonsInPool[i];
                Assert.True(slot.myRenderer.enabled && slot.myHead.enabled);
                Assert.Equal(trans, slot.myRenderer.material.shader);
                Assert.Equal(slot.myInfo.name, slot.myRenderer.material.name);
                // Exactly slot 3 holds the Faberge, and no other slot does.
                Assert.Equal(i == 3, slot.myInfo.name == "Faberge");
                Assert.Equal(slot.myInfo.headMesh, slot.myHead.GetComponent<MeshFilter>().mesh);
                Assert.Equal(new Vector3(0f, 0f, 5f), slot.myHead.transform.localPosition);
            }

            // After 2.1 seconds every slot is back on Diffuse.
            HostLoop.RunSeconds(2.1f);
            Assert.All(layer.DragonsInPool, slot => Assert.Equal(diff, slot.myRenderer.material.shader));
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
                SkydiveLayerScene();
                pool = GameKit.Add<SpawnPool>("World-1");
            });

            // Spawned 300 below the player, the layer stays; moved to 401 above it, the layer is
            // gone a frame later.
            jTopDown3D high = pool.Spawn(prefabLayer, new Vector3(0f, -300f, 0f), Quaternion.identity);
            HostLoop.Run(2);
            Assert.True(high.gameObject.activeSelf);
            high.transform.position = new Vector3(0f, 401f, 0f);
            HostLoop.Run(1);
            Assert.False(high.gameObject.activeSelf);

            // A layer with no transparent shader still despawns after its fade time.
            jTopDown3D faded = pool.Spawn(prefabLayer, new Vector3(0f, -300f, 0f), Quaternion.identity);
            // This prefab sets no shaders, yet FadeOut still keeps the layer for over a second and
            // despawns it by 2.1.
            faded.FadeOut();
            HostLoop.RunSeconds(1f);
            Assert.True(faded.gameObject.activeSelf);
            HostLoop.RunSeconds(1.1f);
            Assert.False(faded.gameObject.activeSelf);
        }
    }
}
