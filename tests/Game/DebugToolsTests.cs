/*
 * Runs the game's debugging and leftover scripts inside built scenes and checks what they show:
 * the object counter panel, the FPS overlay and its labels, the runtime debugger's GUI rows, a set
 * of small temporary movers and loaders, and the pool and inventory examples. Each test starts
 * with GameKit.Reset, builds its objects inside a GameKit.LoadScene callback, then drives frames
 * or seconds through HostLoop before asserting. Tests that change static state (the sprite
 * platform, the debug mode, the console writers) set it back at the end, some inside finally
 * blocks so that a failed assertion still restores it.
 */
using System;
using System.IO;
using CodeStage.AdvancedFPSCounter;
using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Game
{
    public class DebugToolsTests : GameTest
    {
        // G28
        [Fact]
        public void ObjectCounter_shows_its_panel_on_C_counts_the_level_and_warns_at_its_limit()
        {
            GameKit.Reset();
            ObjectCounter counter = null;
            Image panel = null;
            GameKit.LoadScene(() =>
            {
                counter = GameKit.Add<ObjectCounter>("ObjectCounter");
                panel = GameKit.Add<Image>("Panel", counter.transform);
                panel.color = Color.black;
                // The panel starts black so that the later colour checks can tell the warning red
                // apart from the normal colour.
                GameKit.Set(counter, "panelImage", panel);
                // With a limit of 3, the level below reaches it exactly. Two cloud bushes plus one
                // Airplane-tagged object, counted under platforms, make a total of 3, and the test
                // expects that total to turn the panel red.
                GameKit.Set(counter, "warningNumber", 3);
                GameKit.Set(counter, "warningPanelColor", Color.red);
                // All nine count texts are children of the panel, because the asserts find them by
                // name under it.
                foreach (string text in new[] { "totalText", "enemiesText", "scrapsText", "eggsText", "powerupsText", "balloonsText", "platformsText", "cloudBushesText", "blockPlatformsText" })
                {
                    GameKit.Set(counter, text, GameKit.Add<Text>(text, panel.transform));
                }
                // The panel starts hidden so that the C press has something to show.
                panel.gameObject.SetActive(false);
                GameKit.Add<CloudBush>("CloudBush");
                GameKit.Add<CloudBush>("CloudBush");
                new GameObject("Plane").tag = "Airplane";
            });

            Input.HostPressKey(KeyCode.C);
            // Twelve frames give the key press and the first scan time to fill the texts.
            HostLoop.Run(12);

            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal("CLOUD BUSHES\n2", panel.transform.Find("cloudBushesText").GetComponent<Text>().text);
            Assert.Equal("PLATFORMS\n1", panel.transform.Find("platformsText").GetComponent<Text>().text);
            Assert.Equal("TOTAL\n3", panel.transform.Find("totalText").GetComponent<Text>().text);
            Assert.Equal(Color.red, panel.color);

            // A second after the scan the panel scans again, and goes back to its colour under the limit.
            UnityEngine.Object.Destroy(GameObject.FindGameObjectWithTag("Airplane"));
            // One and a half seconds covers the one-second rescan, with some room to spare.
            HostLoop.RunSeconds(1.5f);
            Assert.Equal("TOTAL\n2", panel.transform.Find("totalText").GetComponent<Text>().text);
            // A total of 2 is under the limit of 3, so the panel goes back to black.
            Assert.Equal(Color.black, panel.color);

            Input.HostPressKey(KeyCode.C);
            HostLoop.Run(1);
            // A second C press hides the panel again within one frame.
            Assert.False(panel.gameObject.activeSelf);
        }

        [Fact]
        public void FPS_overlay_toggles_and_resets_on_its_actions_and_labels_show_the_platform_and_run()
        {
            GameKit.Reset();
            AFPSCounter fps = null;
            UILabel platform = null;
            jUIEditorInfo info = null;
            // CurrentPlatform is static. It is set before the scene loads so that platformDebug
            // reads it during the load, and it is emptied again at the end of the test.
            tk2dSystem.CurrentPlatform = "2x";
            GameKit.LoadScene(() =>
            {
                fps = GameKit.Add<AFPSCounter>("AFPSCounter");
                // Starting disabled lets the first toggle show that it turns the counter on.
                fps.OperationMode = OperationMode.Disabled;
                GameKit.Add<AdvancedFPSController>("FPSController");
                platform = GameKit.Add<UILabel>("Platform");
                platform.gameObject.AddComponent<platformDebug>();
                info = GameKit.Add<jUIEditorInfo>("EditorInfo");
                info.lblDist = GameKit.Add<UILabel>("Dist", info.transform);
                info.lblTime = GameKit.Add<UILabel>("Time", info.transform);
                // The player as the level editor holds it; its run upkeep is the run's job, not this one's.
                jCharInterface player = SetPieceKit.Player(Vector3.zero);
                player.distFromStart = 42.5f;
                player.timeThisDragon = 7f;
            });

            // The labels are filled during the load: the platform name gets its prefix, while the
            // distance and time appear as plain numbers, 42.5 and 7.
            Assert.Equal("Sprite Platform: 2x", platform.text);
            Assert.Equal("42.5", info.lblDist.text);
            Assert.Equal("7", info.lblTime.text);

            GameKit.Press("Toggle FPS Overlay");
            Assert.Equal(OperationMode.Normal, fps.OperationMode);

            // The resets go to the live counter and leave the overlay on.
            GameKit.Press("Reset Average FPS");
            Assert.Equal(OperationMode.Normal, fps.OperationMode);
            // A second toggle returns the counter to Disabled, so the action flips between the two
            // modes.
            GameKit.Press("Toggle FPS Overlay");
            Assert.Equal(OperationMode.Disabled, fps.OperationMode);
            tk2dSystem.CurrentPlatform = "";
        }

        [Fact]
        public void mRuntimeDebugger_draws_each_recorded_value_on_its_row()
        {
            GameKit.Reset();
            mRuntimeDebugger debugger = null;
            GameObject player = null;
            GameKit.LoadScene(() =>
            {
                // The camera the debugger reads through; its own work is the camera job's.
                SetPieceKit.Camera(Vector3.zero).enabled = false;
                debugger = GameKit.Add<mRuntimeDebugger>("Debugger");
                // Unity's serializer fills a serializable class array with instances.
                debugger.AllDebugVars = Array.ConvertAll(new int[350], i => new mRuntimeDebugger.DEBUGVARS());
                player = new GameObject("Player");
            });
            // The debug mode is static, so it is switched on outside the scene and always reset in
            // the finally block.
            mRuntimeDebugger.RealTimeDebugMode = 1;
            try
            {
                // ResetIndex sends the rows back to the first slot before this frame's values are
                // recorded.
                debugger.ResetIndex();
                debugger.UpdateVarFloat("speed", 12f, player);
                debugger.UpdateVarBool("grounded", true, player);
                debugger.UpdateVarString("state", "RUN", debugger.gameObject);
                HostLoop.Run(1);

                // There is one label per recorded value, in the order the values were recorded.
                Assert.Equal(3, GUI.Labels.Count);
                Assert.Equal("Player (UnityEngine.GameObject)    speed     12", GUI.Labels[0].Value);
                // The second row has no object name in front, because it was recorded for the same
                // object as the row above. The third row names the debugger's own object.
                Assert.Equal("    grounded     True", GUI.Labels[1].Value);
                Assert.Equal("Debugger (UnityEngine.GameObject)    state     RUN", GUI.Labels[2].Value);
                // 0.15 of a 1080-high screen is 162, and the third row sits 40 below that, so its
                // y is 202, checked to three decimals.
                Assert.Equal(1080f * 0.15f + 40f, GUI.Labels[2].Key.y, 3);

                // Out of debug mode nothing is recorded; the next frame's rows start again at the top.
                mRuntimeDebugger.RealTimeDebugMode = 0;
                debugger.ResetIndex();
                debugger.UpdateVarFloat("speed", 13f, player);
                HostLoop.Run(1);
                // With the mode at 0 the update records nothing, so no label is drawn.
                Assert.Empty(GUI.Labels);
            }
            finally
            {
                mRuntimeDebugger.RealTimeDebugMode = 0;
                debugger.ResetIndex();
            }
        }

        [Fact]
        public void Temp_scripts_load_the_loader_and_pin_spin_follow_and_unparent_their_objects()
        {
            GameKit.Reset();
            bool loaderLoaded = false;
            // Build index 5 is registered as the loader scene and flips a flag when it loads,
            // which lets the test see Temploadup load it.
            HostLoop.RegisterScene(5, "Loader - Mesosphere", () => loaderLoaded = true);
            Transform player = null, cam = null, moon = null, arm = null, pinned = null, spinner = null, dragged = null, locked = null;
            GameKit.LoadScene(() =>
            {
                player = new GameObject("Player").transform;
                cam = new GameObject("Cam").transform;
                dragged = GameKit.Add<TestDragRot>("DragRot").transform;
                dragged.GetComponent<TestDragRot>().playertrans = player;
                locked = GameKit.Add<Camera>("LockedCam").transform;
                locked.gameObject.AddComponent<TempLock2Cam>().cam = cam.gameObject;
                moon = GameKit.Add<TempMoonHax>("Moon", new GameObject("Sky").transform).transform;
                Transform body = new GameObject("Body").transform;
                body.position = new Vector3(1f, 2f, 3f);
                arm = GameKit.Add<TempUnparentArm>("Arm", body).transform;
                pinned = GameKit.Add<HingeJoint2D>("Pinned").transform;
                pinned.gameObject.AddComponent<TempHingeMe>();
                pinned.GetComponent<HingeJoint2D>().connectedBody = GameKit.Add<Rigidbody2D>("Anchor");
                spinner = GameKit.Add<TempSpin>("Spinner").transform;
            });
            // The positions are set after the load, so the scripts have to track their targets
            // during the run rather than copy them once at start.
            player.position = new Vector3(5f, 1f, 0f);
            cam.position = new Vector3(0f, 3f, -10f);
            moon.parent.position = new Vector3(10f, 0f, 0f);
            pinned.GetComponent<HingeJoint2D>().connectedBody.transform.position = new Vector3(-2f, 4f, 0f);
            moon.rotation = Quaternion.Euler(0f, 0f, 30f);
            // Four seconds gives every script in the scene time to act.
            HostLoop.RunSeconds(4f);

            Assert.Equal(player.position, dragged.position);
            Assert.Equal(cam.position, locked.position);
            Assert.Equal(TransparencySortMode.Orthographic, locked.GetComponent<Camera>().transparencySortMode);
            // The moon ends at a fixed place, whatever its sky parent's position and its own
            // 30-degree tilt were, and its rotation is reset to identity.
            Assert.Equal(new Vector3(696f, 328f, 2000f), moon.position);
            Assert.Equal(Quaternion.identity, moon.rotation);
            // The arm loses its parent but keeps the world position its body gave it, (1, 2, 3).
            Assert.Null(arm.parent);
            Assert.Equal(new Vector3(1f, 2f, 3f), arm.position);
            // The hinged object ends up on its anchor's position.
            Assert.Equal(new Vector3(-2f, 4f, 0f), pinned.position);
            // After four seconds the spinner is turned one degree from identity, checked to one
            // decimal.
            Assert.Equal(1f, Quaternion.Angle(Quaternion.identity, spinner.rotation), 1);

            Assert.False(loaderLoaded);
            // Temploadup is added only after the check, so the flag can only have been set by this
            // component's first frame.
            GameKit.Add<Temploadup>("LoadUp");
            HostLoop.Run(1);
            Assert.True(loaderLoaded);
            Assert.Equal("Loader - Mesosphere", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void Temp_movers_slide_the_platform_respawn_it_off_screen_and_start_the_dive_at_its_drag()
        {
            GameKit.Reset();
            TempPltTest platform = null;
            Rigidbody diver = null;
            GameKit.LoadScene(() =>
            {
                GameKit.Add<Camera>("Main Camera").tag = "MainCamera";
                platform = GameKit.Add<TempPltTest>("Platform");
                platform.gameObject.AddComponent<tk2dSprite>();
                platform.gameObject.AddComponent<Rigidbody>().useGravity = false;
                // With myVel at 5 and no gravity, one second gives a velocity of (-5, 0, 0) and an
                // x near -5.
                platform.myVel = 5f;
                diver = GameKit.Add<Rigidbody>("Diver");
                diver.useGravity = false;
                diver.gameObject.AddComponent<tk2dAnimatedSprite>();
                diver.gameObject.AddComponent<TempSDMove>();
            });
            HostLoop.RunSeconds(1f);

            Assert.Equal(new Vector3(-5f, 0f, 0f), platform.GetComponent<Rigidbody>().velocity);
            Assert.Equal(-5f, platform.transform.position.x, 1);
            // A platform leaving the view comes back two screens to the right, at depth 20, as one of three sprites.
            platform.SendMessage("OnBecameInvisible");
            Assert.True(platform.transform.position.x > 0f);
            Assert.Equal(20f, platform.transform.position.z);
            // The sprite id is 0, 1 or 2, one of the three sprites.
            Assert.InRange(platform.mySprite.spriteId, 0, 2);

            // 50 / (1 * 200) = 0.25 a second, eased over a fixed step: 0.25 / 1.005.
            Assert.Equal(0.2488f, diver.drag, 4);
            // It falls straight down near minVel 100, which drag keeps it a little under.
            Assert.Equal(0f, diver.velocity.x);
            Assert.InRange(diver.velocity.y, -100f, -80f);
            // This is the slow skydive clip for the downward speed checked above.
            Assert.Equal("SkydiveSlow", diver.GetComponent<tk2dAnimatedSprite>().CurrentClip.name);
        }

        [Fact]
        public void Pool_examples_report_their_pool_and_inventory_examples_equip_items()
        {
            GameKit.Reset();
            // Console output and errors both go to one StringWriter, so the examples' log lines
            // and the unresolved item error can be searched in a single text.
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out, errors = Console.Error;
            Console.SetOut(log);
            Console.SetError(log);
            SpawnPool pool = null;
            InvEquipment equipment = null;
            // The sword's id of 7 matches the first of the knight's item IDs, and its level range
            // of 3 to 5 bounds the level the equipped item may get.
            InvBaseItem sword = new InvBaseItem { id = 7, name = "Sword", slot = InvBaseItem.Slot.Weapon, minItemLevel = 3, maxItemLevel = 5 };
            try
            {
                GameKit.LoadScene(() =>
                {
                    GameKit.Add<OnCreatedDelegateExample>("Example").poolName = "Shapes";
                    pool = GameKit.Add<SpawnPool>("Shapes");
                    GameKit.Add<InvDatabase>("Database").items.Add(sword);
                    // No database entry has the ID 99, so it is the one the log reports as
                    // unresolved.
                    GameKit.Add<EquipItems>("Knight").itemIDs = new[] { 7, 99 };
                    equipment = GameKit.Add<InvEquipment>("Squire");
                    equipment.gameObject.AddComponent<EquipRandomItem>().equipment = equipment;
                });
                GameObject prefab = HostLoop.CreatePrefab("Cube");
                prefab.AddComponent<OnSpawnedExample>();
                // Spawning and then despawning one prefab in the pool makes OnSpawnedExample log
                // both events.
                Transform cube = pool.Spawn(prefab.transform);
                pool.Despawn(cube);
                // OnClick makes EquipRandomItem equip an item from the database. The sword is the
                // only entry, so it has to be the sword.
                equipment.SendMessage("OnClick");
                HostLoop.Run(1);
            }
            finally
            {
                // The writers are put back in finally so that a failure does not leave later tests
                // writing into this log.
                Console.SetOut(console);
                Console.SetError(errors);
            }

            string text = log.ToString();
            Assert.Contains("OnCreatedDelegateExample RunMe ran for pool Shapes", text);
            Assert.Contains("OnSpawnedExample | OnSpawned running for 'Cube' in pool 'Shapes'.", text);
            Assert.Contains("OnSpawnedExample | OnDespawned unning for 'Cube' in pool 'Shapes'.", text);

            GameObject knight = GameObject.Find("Knight");
            InvGameItem worn = knight.GetComponent<InvEquipment>().equippedItems[(int)InvBaseItem.Slot.Weapon];
            Assert.Same(sword, worn.baseItem);
            Assert.InRange(worn.itemLevel, 3, 5);
            Assert.Contains("Can't resolve the item ID of 99", text);
            // After equipping, EquipItems is gone from the knight, and the equipped sword is found
            // on an InvEquipment on the same object.
            Assert.Null(knight.GetComponent<EquipItems>());
            Assert.Same(sword, equipment.equippedItems[(int)InvBaseItem.Slot.Weapon].baseItem);
        }
    }
}
