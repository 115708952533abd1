/*
 * Checks the power-ups of a run: pickups touched or given directly, shields, combined boots, grey
 * locked pickups, character swaps, sword trails, teeth, HUD slots and camera effects. RunScene
 * builds the run scene behind these tests and the pickup tests. It resets the game, loads the boot
 * scene, writes the unlocked power-ups into the save, builds the run through FightKit, and keeps
 * the player, the power-up manager and the HUD slot manager in static fields. Its other helpers
 * add the shield, pickups and pools, and they read market values and the pause listener count.
 * Timed effects are checked by running seconds of frames through HostLoop and reading the state
 * inside and after each duration.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PathologicalGames;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class PowerUpTests : GameTest
    {
        // G13
        [Fact]
        public void Running_into_a_shield_pickup_turns_the_shield_on_with_a_HUD_slot_until_its_time_runs_out()
        {
            // Only SHIELD is unlocked in the save, and the shield effect is added as the player's
            // child before the run starts.
            RunScene.Build(false, player => RunScene.AddShield(player), PowerUpType.SHIELD);
            jBasePowerUp pickup = RunScene.AddPickup(PowerUpType.SHIELD, new Vector3(100f, 0f, 0f));
            // The pickup sits at x = 100, so after one frame the shield is not yet active.
            HostLoop.Run(1);
            Assert.False(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.SHIELD));

            RunScene.Player.transform.position = pickup.transform.position;
            HostLoop.Run(2);

            Assert.True(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.SHIELD));
            Assert.False(pickup.GetComponent<MeshRenderer>().enabled);
            jUIPowerUpSlot slot = RunScene.Slots.PowerUpSlots[PowerUpType.SHIELD];
            Assert.Equal("PU_Shield", slot.mySprite.CurrentSprite.name);
            Assert.True(RunScene.Player.shieldEffectControl.shieldEnabled);

            RunScene.Player.transform.position = Vector3.zero;
            // At 7 s the shield is counting down and its slot plays its sound; by 10 s it has
            // ended.
            HostLoop.RunSeconds(7f);
            Assert.True(RunScene.PowerUps.GetPowerupCountdown(PowerUpType.SHIELD));
            Assert.True(slot.GetComponent<AudioSource>().isPlaying);

            HostLoop.RunSeconds(3f);

            Assert.False(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.SHIELD));
            Assert.False(RunScene.Slots.PowerUpSlots.ContainsKey(PowerUpType.SHIELD));
            // Unity's overloaded == reports a destroyed component as null; Assert.Null would not,
            // because the C# reference is still set.
            Assert.True(slot == null);
            Assert.False(RunScene.Player.shieldEffectControl.shieldEnabled);
        }

        [Fact]
        public void A_hit_takes_the_whole_shield_instead_of_HP_and_its_slot_drains_before_it_goes()
        {
            jCharHitbox hitbox = null;
            RunScene.Build(false, player =>
            {
                RunScene.AddShield(player);
                hitbox = GameKit.Add<jCharHitbox>("Hitbox", player.transform);
                FightKit.Wire(hitbox, slots: 0, live: false);
            }, PowerUpType.SHIELD);
            // Two pickups give two shield instances. The single hit below takes both, leaving a
            // count of 0 and the HP unchanged.
            RunScene.PowerUps.PickupPowerup(PowerUpType.SHIELD);
            RunScene.PowerUps.PickupPowerup(PowerUpType.SHIELD);
            HostLoop.Run(1);
            int hp = RunScene.Player.myHP;

            hitbox.GotHurt(1);
            HostLoop.RunSeconds(0.2f);

            Assert.Equal(hp, RunScene.Player.myHP);
            Assert.False(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.SHIELD));
            Assert.Equal(0, RunScene.PowerUps.CheckPowerUps(PowerUpType.SHIELD));
            jUIPowerUpSlot slot = RunScene.Slots.PowerUpSlots[PowerUpType.SHIELD];
            // 0.2 s after the hit, the slot is partway drained: its clip height sits strictly
            // between empty and full.
            Assert.InRange(slot.mySprite.ClipRect.height, 0.01f, 0.99f);

            HostLoop.RunSeconds(1f);
            Assert.True(slot == null);
            Assert.False(RunScene.Player.shieldEffectControl.shieldEnabled);
        }

        [Fact]
        public void A_second_boot_merges_into_the_combined_boots_with_the_time_left_carried_over()
        {
            RunScene.Build(false, null, PowerUpType.DOUBLE_JUMP, PowerUpType.SPIKE_BOOTS);
            RunScene.PowerUps.PickupPowerup(PowerUpType.DOUBLE_JUMP);
            // Picked twice, the first boot holds two instances, and the merge clears both.
            RunScene.PowerUps.PickupPowerup(PowerUpType.DOUBLE_JUMP);
            HostLoop.RunSeconds(4f);
            // The time left on the double jump after 4 s is read just before the merge.
            float left = RunScene.PowerUps.GetPowerupTime(PowerUpType.DOUBLE_JUMP);

            RunScene.PowerUps.PickupPowerup(PowerUpType.SPIKE_BOOTS);
            HostLoop.Run(1);

            Assert.False(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.DOUBLE_JUMP));
            Assert.False(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.SPIKE_BOOTS));
            Assert.True(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.DOUBLE_SPIKE));
            // The combined boots get 10 s plus the time left; with 8 s left, for example, the
            // accepted range is 17.9 to 18 s, allowing for the frame run after the pickup.
            Assert.InRange(RunScene.PowerUps.GetPowerupTime(PowerUpType.DOUBLE_SPIKE), 10f + left - 0.1f, 10f + left);
            Assert.True(RunScene.PowerUps.CheckBootDouble() && RunScene.PowerUps.CheckBootSpike());
            // Only one HUD slot remains, keyed DOUBLE_SPIKE, and the combined power-up reports
            // unlocked even though Build saved it as LOCKED.
            Assert.Equal(new[] { PowerUpType.DOUBLE_SPIKE }, RunScene.Slots.PowerUpSlots.Keys);
            Assert.False(RunScene.PowerUps.GetPowerUpLocked(PowerUpType.DOUBLE_SPIKE));
        }

        [Fact]
        public void A_pickup_the_save_has_not_unlocked_is_grey_and_cannot_be_taken_and_an_upgraded_one_shows_its_upgrade()
        {
            RunScene.Build(false, null, PowerUpType.HOVER);
            // HOVER is unlocked and upgraded once; SHIELD is not in the unlocked list, so the save
            // holds it as LOCKED.
            RunScene.PowerUps.UpgradePowerup(PowerUpType.HOVER);

            jBasePowerUp locked = RunScene.AddPickup(PowerUpType.SHIELD, Vector3.zero);
            jBasePowerUp upgraded = RunScene.AddPickup(PowerUpType.HOVER, new Vector3(100f, 0f, 0f));
            HostLoop.Run(2);

            // The locked pickup swaps to its grey sprite and turns its collider off; the upgraded
            // one shows the sprite with its upgrade number.
            Assert.Equal("PU_GREY-Shield", locked.GetComponent<tk2dSprite>().CurrentSprite.name);
            Assert.False(locked.GetComponent<Collider>().enabled);
            Assert.False(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.SHIELD));
            Assert.Equal("PU_HOVER 1", upgraded.GetComponent<tk2dSprite>().CurrentSprite.name);

            RunScene.Player.transform.position = upgraded.transform.position;
            HostLoop.Run(2);
            // Once touched, the upgraded hover runs for 12 s, and the lower bound of 11.9 allows
            // for the frames already run.
            Assert.InRange(RunScene.PowerUps.GetPowerupTime(PowerUpType.HOVER), 11.9f, 12f);
        }

        [Fact]
        public void A_sword_pickup_spawned_for_Syd_is_swapped_for_bread()
        {
            // A run as Syd, with the sword and the bread both unlocked and both prefabs listed in
            // the Persistent pool.
            RunScene.Build(true, null, PowerUpType.SWORD_LIGHT, PowerUpType.BREAD_LIGHT);
            SpawnPool pool = PoolManager.Pools["Persistent"];
            pool.prefabList.Add(RunScene.PickupPrefab(PowerUpType.SWORD_LIGHT, "PU_SwordLight"));
            pool.prefabList.Add(RunScene.PickupPrefab(PowerUpType.BREAD_LIGHT, "PU_BreadLight"));

            Transform sword = pool.Spawn("PU_SwordLight", new Vector3(5f, 0f, 0f), Quaternion.identity);
            HostLoop.Run(1);

            // One frame after spawning, the sword is switched off, and the only pickup left is
            // bread at the sword's position.
            Assert.False(sword.gameObject.activeSelf);
            jBasePowerUp bread = Assert.Single(UnityEngine.Object.FindObjectsOfType<jBasePowerUp>());
            Assert.Equal(PowerUpType.BREAD_LIGHT, bread.MyType);
            Assert.Equal(new Vector3(5f, 0f, 0f), bread.transform.position);
        }

        [Fact]
        public void A_sword_from_nothing_switches_Stan_s_sword_box_on_and_gives_the_trail_the_sword_s_colours()
        {
            RunScene.Build(false, null, PowerUpType.SWORD_DARK);
            PlayerTrailMatControl trail = RunScene.Player.TrailControl;
            // A one-key magenta gradient is set as the trail's dark sword colour, so the test can
            // check that it is handed on.
            Gradient dark = new Gradient { colorKeys = new[] { new GradientColorKey(Color.magenta, 0f) } };
            GameKit.Set(trail, "darkSwordColor", dark);

            RunScene.PowerUps.PickupPowerup(PowerUpType.SWORD_DARK);
            HostLoop.Run(1);

            // Picking up the dark sword with no sword held enables the sword box. It also gives
            // the special trail this very gradient object and colours the particle material's
            // _ColorMult with the gradient's key.
            Assert.True(RunScene.Player.swordCollider.GetComponent<BoxCollider>().enabled);
            Assert.Same(dark, trail.specialTrail.colorGradient);
            Assert.Equal(Color.magenta, trail.specialTrail.GetComponentInChildren<ParticleSystemRenderer>().sharedMaterial.GetColor("_ColorMult"));
        }

        [Fact]
        public void A_tooth_is_counted_scored_and_filed_and_only_teeth_held_can_be_spent()
        {
            RunScene.Build();
            // Two teeth of one kind are given: the count is 2, and the water and the inventory
            // entry hold that tooth's market value.
            RunScene.PowerUps.GiveTooth(jPowerUpManager.DragonToothType.WORLD_1_2, 2);

            Assert.Equal(2, RunScene.PowerUps.DragonTeeth[jPowerUpManager.DragonToothType.WORLD_1_2]);
            Assert.Equal(RunScene.Value("WORLD_1_2"), RunScene.Player.water);
            Assert.Equal(RunScene.Value("WORLD_1_2"), Inventory.instance.teeth["Shelf_1-2ThermoTooth"].waterValue);

            // Spending more teeth than are held, or a kind never given, fails; spending exactly
            // the two held succeeds and leaves 0.
            Assert.False(RunScene.PowerUps.SpendTooth(jPowerUpManager.DragonToothType.WORLD_1_2, 3));
            Assert.False(RunScene.PowerUps.SpendTooth(jPowerUpManager.DragonToothType.WORLD_1_1));
            Assert.True(RunScene.PowerUps.SpendTooth(jPowerUpManager.DragonToothType.WORLD_1_2, 2));
            Assert.Equal(0, RunScene.PowerUps.DragonTeeth[jPowerUpManager.DragonToothType.WORLD_1_2]);
        }

        [Fact]
        public void A_HUD_slot_hidden_and_shown_again_fades_out_with_the_rest_and_leaves_no_pause_listener_once_gone()
        {
            RunScene.Build(false, null, PowerUpType.SHIELD);
            // The pause listener count before the slot exists is the baseline.
            int listeners = RunScene.PauseListeners();
            RunScene.PowerUps.PickupPowerup(PowerUpType.SHIELD);
            HostLoop.Run(1);
            jUIPowerUpSlot slot = RunScene.Slots.PowerUpSlots[PowerUpType.SHIELD];

            // The HUD is hidden and shown again while the shield runs.
            RunScene.Slots.gameObject.SetActive(false);
            RunScene.Slots.gameObject.SetActive(true);
            // Hiding and showing the HUD leaves one listener for the slot, not two.
            Assert.Equal(listeners + 1, RunScene.PauseListeners());

            // The ending fades every slot out, counting down or not.
            jUIPowerUpManager.m_instance.FadeOutAllPowerups();
            HostLoop.RunSeconds(1f);
            // After 1 s the slot is fully faded. 9.5 s later the shield is over, the slot is
            // destroyed and the listener count is back at the baseline.
            Assert.Equal(0f, slot.mySprite.color.a);

            HostLoop.RunSeconds(9.5f);
            Assert.True(slot == null);
            Assert.Equal(listeners, RunScene.PauseListeners());
        }

        [Fact]
        public void Juice_pixelates_and_greys_the_camera_and_boosts_the_combo_until_it_runs_out()
        {
            PUCameraEffectManager fx = null;
            RunScene.Build(false, player =>
            {
                fx = GameKit.Add<PUCameraEffectManager>("Camera");
                FightKit.Wire(fx, slots: 0, live: false);
                // A 1 s ramp up, a 2 s ramp down and a top pixel size of 8; each check below comes
                // 1.5 s after a pickup, past the ramp up.
                GameKit.Set(fx, "RampUpTime", 1f);
                GameKit.Set(fx, "RampDownTime", 2f);
                GameKit.Set(fx, "MaxPixelization", 8);
            }, PowerUpType.PIXELATE, PowerUpType.BLACK_WHITE);
            SimplePixelizer pixelizer = fx.GetComponentInChildren<SimplePixelizer>();
            UnityStandardAssets.ImageEffects.ColorCorrectionCurves colours = fx.GetComponentInChildren<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();

            RunScene.PowerUps.PickupPowerup(PowerUpType.PIXELATE);
            HostLoop.RunSeconds(1.5f);
            Assert.Equal(8, pixelizer.pixelize);
            // Pixelate alone ramps to 8 and sets the combo counter to 20.
            Assert.Equal(20, RunScene.Player.comboCounter);

            RunScene.PowerUps.PickupPowerup(PowerUpType.BLACK_WHITE);
            HostLoop.RunSeconds(1.5f);
            // Black-and-white on top of pixelate merges into PIXEL_BW: the pixel size stays 8,
            // saturation drops to 0 and the combo boost is 30.
            Assert.True(RunScene.PowerUps.CheckActivePowerUp(PowerUpType.PIXEL_BW));
            Assert.Equal(8, pixelizer.pixelize);
            Assert.Equal(0f, colours.saturation);
            Assert.Equal(30, RunScene.Player.comboBoost);

            // After 20 s the effects have run out and the ramp down has ended, leaving pixel size
            // 1, full saturation and no boost.
            HostLoop.RunSeconds(20f);
            Assert.Equal(1, pixelizer.pixelize);
            Assert.Equal(1f, colours.saturation);
            Assert.Equal(0, RunScene.Player.comboBoost);
        }
    }

    /// <summary>
    /// The run scene the power-up, pickup, combo and HUD jobs live in: the persistent managers, the
    /// player (jCharInterface with its movement), the HUD (jUIControl, BillOfSale, the power-up
    /// slots), the music and the power-up manager. Art and sound the scene would hold are blank
    /// placeholders (see FightKit.Wire).
    /// </summary>
    internal static class RunScene
    {
        /// <summary>
        /// Set by each Build from the scene it built and read by the tests afterwards; they refer
        /// only to the latest build.
        /// </summary>
        public static jCharInterface Player;
        public static jPowerUpManager PowerUps;
        public static jUIPowerUpManager Slots;

        /// <summary>
        /// Builds the run scene (FightKit.BuildRun) for Stan (or Syd) after the boot scene, with the
        /// given power-ups unlocked (BASE in the save, every other one LOCKED), then runs the first frame.
        /// </summary>
        public static void Build(bool syd = false, Action<GameObject> extra = null, params PowerUpType[] unlocked)
        {
            // The boot scene starts the persistent managers and loads the save; the shop has
            // saved the unlocked power-ups in it before the run.
            GameKit.Reset();
            // The boot scene is registered and loaded, and one frame runs, so the save manager
            // exists before the power-ups are stored.
            HostLoop.RegisterScene(Program.BOOT_SCENE, "Boot", Program.BuildBootScene);
            UnityEngine.SceneManagement.SceneManager.LoadScene(Program.BOOT_SCENE);
            HostLoop.Run(1);
            Dictionary<PowerUpType, jPowerUpManager.PowerUpItem> saved = new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>();
            foreach (PowerUpType type in Enum.GetValues(typeof(PowerUpType)))
            {
                // Every PowerUpType gets an entry: BASE if it is in unlocked, otherwise LOCKED,
                // because Array.IndexOf returns -1 when the type is absent. With no unlocked
                // types, everything is saved as LOCKED.
                saved[type] = new jPowerUpManager.PowerUpItem { PowerUpType = type, ItemLevel = Array.IndexOf(unlocked, type) >= 0
                    ? jPowerUpManager.PowerUpItem.UpgradeTier.BASE : jPowerUpManager.PowerUpItem.UpgradeTier.LOCKED };
            }
            SavedGameManager.instance.StorePowerUps(saved);

            GameKit.LoadScene(() =>
            {
                FightKit.BuildRun(syd);
                // The three objects are looked up by type after BuildRun; if more than one of a
                // type exists, FindObjectOfType returns just one of them.
                Player = UnityEngine.Object.FindObjectOfType<jCharInterface>();
                PowerUps = UnityEngine.Object.FindObjectOfType<jPowerUpManager>();
                Slots = UnityEngine.Object.FindObjectOfType<jUIPowerUpManager>();
                FightKit.Wire(GameKit.Add<jLevelManager>("LevelManager"), slots: 0, live: false);

                // The player's box is its hit box: a trigger, as pickups and scraps meet it. The
                // movement's dive, loop and invincibility boxes sit on layers pickups don't
                // touch; only the player's own collider picks things up.
                GameObject player = Player.gameObject;
                // The trigger is added before the loop, so the loop leaves it on. A collider stays
                // enabled only when it sits on the player object itself.
                player.AddComponent<BoxCollider>().isTrigger = true;
                foreach (Collider box in player.GetComponentsInChildren<Collider>())
                {
                    box.enabled = box.gameObject == player;
                }
                // The boots the movement puts on the player at its start, and the puffs that a
                // pair spawns in the persistent pool when it goes on.
                PowerUpType[] boots = { PowerUpType.DOUBLE_JUMP, PowerUpType.SPIKE_BOOTS, PowerUpType.BOUNCY_BOOTS };
                jBaseMovement.BootEquip[] equips = new jBaseMovement.BootEquip[boots.Length];
                Transform[] puffs = new Transform[boots.Length];
                for (int i = 0; i < boots.Length; i++)
                {
                    // Each boot gets its own art child with a renderer, a sprite and an animator.
                    // Its puff prefab takes the same name as equipPuffsName, so the pool holds a
                    // prefab under that name.
                    GameObject art = GameKit.Child(boots[i] + " Boots", player.transform);
                    art.AddComponent<MeshRenderer>();
                    art.AddComponent<tk2dSprite>();
                    equips[i] = new jBaseMovement.BootEquip { powerupTpe = boots[i], animator = art.AddComponent<tk2dSpriteAnimator>(), equipPuffsName = boots[i] + " Puffs" };
                    equips[i].Init();
                    puffs[i] = HostLoop.CreatePrefab(equips[i].equipPuffsName).transform;
                }
                // The three equips replace the movement's bootEquips field as one array, in the
                // order DOUBLE_JUMP, SPIKE_BOOTS, BOUNCY_BOOTS.
                GameKit.Set(Player.GetComponent<jBaseMovement>(), "bootEquips", equips);
                // Running, the hero plays his run clip, which the boots follow.
                player.GetComponent<tk2dAnimatedSprite>().Play("RunSlow");
                // The Persistent pool starts with the puff prefabs, and tests add their own
                // prefabs to it later.
                AddPool("Persistent", puffs);
                // The level's spawner is not run here; pickups only ask it for their pool.
                jSpawnMangager spawner = UnityEngine.Object.FindObjectOfType<jSpawnMangager>();
                spawner.enabled = false;
                // The tests build their level pools under this same name, World-1.
                spawner.LevelName = "World-1";
                if (extra != null)
                {
                    // The extra callback runs after the collider loop, so any colliders it adds
                    // keep their own enabled state.
                    extra(player);
                }
            }, 0);
            // Once the scene is built, FightKit.Ready runs and one frame passes; that frame is
            // where the tests start.
            FightKit.Ready();
            HostLoop.Run(1);
        }

        /// <summary>
        /// The shield effect the player carries as a child (Shield with its fire effect, contact
        /// sphere, particles and rainbow sprite).
        /// </summary>
        public static Shield AddShield(GameObject player)
        {
            GameObject go = GameKit.Child("Shield", player.transform);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<_2dxFX_Fire>();
            Shield shield = go.AddComponent<Shield>();
            // The contact sphere and the rainbow sprite are children of the shield and are handed
            // to it through its fields.
            GameKit.Set(shield, "contactSphere", GameKit.Add<MeshRenderer>("ContactSphere", go.transform).gameObject);
            SpriteRenderer rainbow = GameKit.Add<SpriteRenderer>("RainbowShield", go.transform);
            rainbow.gameObject.AddComponent<_2dxFX_Fire>();
            GameKit.Set(shield, "rainbowShield", rainbow);
            FightKit.Wire(shield, slots: 0, live: false);
            return shield;
        }

        /// <summary>
        /// A power-up pickup as a level piece holds it: sprite, trigger collider, clouds, and the
        /// power-up script, set up as its pool spawn would (OnSpawned).
        /// </summary>
        public static jBasePowerUp AddPickup(PowerUpType type, Vector3 position)
        {
            GameObject go = new GameObject(type + " Pickup");
            go.transform.position = position;
            // The sprite name is PU_ plus the enum name, for example PU_SHIELD for
            // PowerUpType.SHIELD.
            go.AddComponent<tk2dSprite>().SetSprite("PU_" + type);
            go.AddComponent<BoxCollider>().isTrigger = true;
            jCloudPickup clouds = go.AddComponent<jCloudPickup>();
            clouds.FadeCloud1 = GameKit.Add<tk2dSprite>("Cloud1", go.transform).gameObject.AddComponent<jFadeMe>();
            clouds.FadeCloud2 = GameKit.Add<tk2dSprite>("Cloud2", go.transform).gameObject.AddComponent<jFadeMe>();
            FightKit.Wire(clouds.FadeCloud1, slots: 0, live: false);
            FightKit.Wire(clouds.FadeCloud2, slots: 0, live: false);
            jBasePowerUp pickup = go.AddComponent<jBasePowerUp>();
            pickup.MyType = type;
            go.SendMessage("OnSpawned");
            return pickup;
        }

        /// <summary>
        /// A pickup prefab as a pool lists it.
        /// </summary>
        public static Transform PickupPrefab(PowerUpType type, string name)
        {
            GameObject go = HostLoop.CreatePrefab(name);
            go.AddComponent<tk2dSprite>().SetSprite(name);
            go.AddComponent<BoxCollider>().isTrigger = true;
            jCloudPickup clouds = go.AddComponent<jCloudPickup>();
            // Both cloud fields share one fader on a single Cloud child.
            clouds.FadeCloud1 = clouds.FadeCloud2 = GameKit.Add<tk2dSprite>("Cloud", go.transform).gameObject.AddComponent<jFadeMe>();
            go.AddComponent<jBasePowerUp>().MyType = type;
            return go.transform;
        }

        /// <summary>
        /// A spawn pool of the run scene holding the given prefabs.
        /// </summary>
        public static SpawnPool AddPool(string name, params Transform[] prefabs)
        {
            GameObject go = new GameObject(name);
            // The object is built inactive and switched on only after poolName and prefabList are
            // set, so whatever the pool does on activation sees them already in place.
            go.SetActive(false);
            SpawnPool pool = go.AddComponent<SpawnPool>();
            pool.poolName = name;
            pool.prefabList.AddRange(prefabs);
            go.SetActive(true);
            return pool;
        }

        /// <summary>
        /// The market's value today of an item by its market name.
        /// </summary>
        public static int Value(string name)
        {
            // Calls the market's private GetValue on its singleton with the name and today's day
            // number. DateTime ticks count from the start of year 1, so dividing by TicksPerDay
            // gives whole days.
            return (int)typeof(ScrapStockMarket).GetMethod("GetValue", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(ScrapStockMarket.instance, new object[] { name, (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay) });
        }

        public static int PauseListeners()
        {
            // Reads jUIControl's private static OnPause delegate by reflection and counts its
            // subscribers; with none, the field is null and the count is 0.
            Delegate pause = (Delegate)typeof(jUIControl).GetField("OnPause", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return pause == null ? 0 : pause.GetInvocationList().Length;
        }
    }
}
