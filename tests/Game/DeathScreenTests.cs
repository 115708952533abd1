/*
 * Tests the death screen shown at the end of a run. BuildRunWithDeathScreen loads the run scene
 * and gives the save its scrap table. BuildDeathScreen assembles a death screen with its tank
 * prefab, ink story, judgements and item bars. StartRun resets, loads the run, calls
 * FightKit.Ready and hands the lobby's power-up shelves to the save. Each test sets Stan's
 * results, starts the death screen through the UI and runs time forward, then reads the stats, the
 * appraiser's line and the buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Game
{
    public class DeathScreenTests : GameTest
    {
        /// <summary>
        /// The run's managers and Stan, whose UI holds the death screen.
        /// </summary>
        internal static DeathScreen BuildRunWithDeathScreen()
        {
            FightKit.BuildRun();
            // The scrap table is set here because ShelvesBuiltInTheLobby later reads power-up data
            // from it.
            Object.FindObjectOfType<SavedGameManager>().scrapTable = Program.LoadAsset<ScrapTable>("ScrapTable");
            return Object.FindObjectOfType<DeathScreen>();
        }

        /// <summary>
        /// The run's death screen as the main loader scene holds it (its tank prefab under
        /// Resources, its story, two judgements, an item bar per inventory stat).
        /// </summary>
        internal static DeathScreen BuildDeathScreen()
        {
            // The components go onto the prefab returned by Resources.Load, and its one transform
            // serves as both water sprite and tween root.
            GameObject tankPrefab = Resources.Load<GameObject>("DeathScreenTanks/Water Tank 0");
            DeathScreenTank tank = tankPrefab.AddComponent<DeathScreenTank>();
            tank.meterText = tankPrefab.AddComponent<SuperTextMesh>();
            tank.waterParticles = tankPrefab.AddComponent<ParticleSystem>();
            tank.waterSprite = tank.tweenRoot = tankPrefab.transform;

            DeathScreen screen = GameKit.Add<DeathScreen>("DeathScreen");
            screen.gameObject.AddComponent<AudioSource>();
            GameKit.Set(screen, "inkJSON", Resources.Load<TextAsset>("Ink/DeathScreen"));
            // Thresholds in millilitres: DRY from 0 and WET from 1000.
            GameKit.Set(screen, "judgements", new List<DeathScreen.JudgementThreshold>
            {
                new DeathScreen.JudgementThreshold { waterThresholdML = 0, judgementWord = "DRY" },
                new DeathScreen.JudgementThreshold { waterThresholdML = 1000, judgementWord = "WET" },
            });
            DeathScreen.DeathScreenStatInventory dragons = new DeathScreen.DeathScreenStatInventory();
            DeathScreen.DeathScreenStatInventory eggs = new DeathScreen.DeathScreenStatInventory();
            // Dragons killed are shown with a tooth bar and eggs with an egg bar, each on its own
            // grid.
            GameKit.Set(FightKit.Wire(dragons), "itemBar", ItemBar(InventoryItemType.Tooth));
            GameKit.Set(FightKit.Wire(eggs), "itemBar", ItemBar(InventoryItemType.Egg));
            GameKit.Set(screen, "dragonsKilledStat", dragons);
            GameKit.Set(screen, "eggsStat", eggs);
            FightKit.Wire(screen, 3);
            // The AppraiserDave found under the screen gets an Animator.
            screen.GetComponentInChildren<AppraiserDave>().gameObject.AddComponent<Animator>();
            return screen;
        }

        static InventoryGrid ItemBar(InventoryItemType type)
        {
            InventoryGrid grid = GameKit.Add<Image>(type + " Bar").gameObject.AddComponent<InventoryGrid>();
            grid.gameObject.AddComponent<GridLayoutGroup>();
            grid.itemType = type;
            InventoryLayout layout = ScriptableObject.CreateInstance<InventoryLayout>();
            // Twelve items over six columns make two rows.
            layout.maxItemCount = 12;
            layout.numColumns = 6;
            GameKit.Set(grid, "layouts", new[] { layout });
            return grid;
        }

        /// <summary>
        /// What the lobby's shelves hand the persistent save before a run: its power-ups as the
        /// shop shows them (none bought).
        /// </summary>
        static void ShelvesBuiltInTheLobby()
        {
            SavedGameManager save = SavedGameManager.instance;
            Dictionary<PowerUpType, AppraiserPowerup> byType = new Dictionary<PowerUpType, AppraiserPowerup>();
            // Makes one shelf item per power-up type a tooth maps to. A type mapped by two teeth
            // keeps only the later item in byType.
            foreach (PowerUpType type in save.toothToPowerupDict.Values)
            {
                AppraiserPowerup item = HostLoop.CreatePrefab(type.ToString()).AddComponent<AppraiserPowerup>();
                item.powerupType = type;
                // Types with no data in the scrap table get a blank PowerupData rather than null.
                save.scrapTable.powerupDataByType.TryGetValue(type, out PowerupData data);
                item.powerupData = data ?? new PowerupData();
                byType[type] = item;
            }
            save.StoreAppraiserPowerupInfo(byType);
        }

        /// <summary>
        /// The run with its death screen loaded and started, the lobby's shelves handed to the save.
        /// </summary>
        internal static DeathScreen StartRun()
        {
            GameKit.Reset();
            DeathScreen screen = null;
            GameKit.LoadScene(() => screen = BuildRunWithDeathScreen());
            FightKit.Ready();
            // The shelves must come after the scene load, which sets the scrap table they read.
            ShelvesBuiltInTheLobby();
            return screen;
        }

        static string Said(DeathScreen screen)
        {
            return screen.GetComponentInChildren<SpeechBubble>().textMesh.text;
        }

        // G17
        [Fact]
        public void A_death_banks_the_water_counts_the_run_has_the_appraiser_judge_it_and_Confirm_restarts()
        {
            DeathScreen screen = StartRun();
            jCharInterface stan = jCharInterface.instance;
            // 100000 already saved plus the run's 250000 banks to 350000. The appraiser's 2.5
            // liters is the run's 250000.
            SavedGameManager.instance.AddWater(100000);
            stan.waterAtStartOfRun = 100000;
            stan.water = 250000;
            // 83.5 s shows as 1:23, with the half second dropped.
            stan.timeOfDeath = 83.5f;
            stan.bestCombo = 7;

            jUIControl.m_Instance.StartDeathScreen();
            // Thirty seconds gives the screen time to play its counts and the appraiser's line
            // through.
            HostLoop.RunSeconds(30f);

            Assert.True(screen.deathScreenOn);
            Assert.Equal(350000, SavedGameManager.instance.GetWater());
            Assert.Equal("1:23", ((DeathScreen.DeathScreenStat)FightKit.Get(screen, "timeStat")).amountText.text);
            Assert.Equal("7", ((DeathScreen.DeathScreenStat)FightKit.Get(screen, "maxComboStat")).amountText.text);
            Assert.Same(((Sprite[])FightKit.Get(screen, "stanPortraits"))[0], ((Image)FightKit.Get(screen, "portraitImage")).sprite);
            Assert.True(SavedGameManager.instance.GetFirstRunComplete());
            Assert.Equal("You brought me 2.5 liters. Not bad.", Said(screen));
            Assert.Equal("RESTART", ((Text)FightKit.Get(screen, "rightButtonText")).text);

            // The loader and world scenes are registered before Confirm so the restart has scenes
            // to load.
            HostLoop.RegisterScene(LoadingManager.MAIN_LOADER_SCENE, "MainLoader", null);
            HostLoop.RegisterScene(LoadingManager.MAIN_LOADER_SCENE + 1, "World1", null);
            GameKit.Press("Confirm", 1);
            HostLoop.RunSeconds(5f);
            Assert.True(SceneManager.GetSceneByBuildIndex(LoadingManager.MAIN_LOADER_SCENE).isLoaded);
        }

        // A new tooth forces the lobby: only its button shows, Confirm (restart) is ignored and
        // Cancel goes to the lobby. Eaten by Ijeoma, no ship comes and Dave has his own line.
        [Fact]
        public void Eaten_by_Ijeoma_with_a_new_tooth_the_screen_forces_the_lobby()
        {
            DeathScreen screen = StartRun();
            // The test treats a tooth count of 1 with SWORD_LIGHT in the power-up dictionary as a
            // new tooth.
            jPowerUpManager.instance.DragonTeeth[jPowerUpManager.DragonToothType.WORLD_1_1] = 1;
            jPowerUpManager.instance.PowerUpDict[PowerUpType.SWORD_LIGHT] = new jPowerUpManager.PowerUpItem { PowerUpType = PowerUpType.SWORD_LIGHT };

            // Started with (false, true), the eaten case of this test, the screen hides the ship.
            jUIControl.m_Instance.StartDeathScreen(false, true);
            HostLoop.RunSeconds(30f);

            Assert.False(((Transform)FightKit.Get(screen, "ship")).gameObject.activeSelf);
            Assert.Equal("Eaten whole, and not a drop lost.", Said(screen));
            Assert.Equal("LOBBY", ((Text)FightKit.Get(screen, "leftButtonText")).text);
            HostLoop.RegisterScene(LoadingManager.MAIN_MENU_SCENE, "MainMenu", null);
            HostLoop.RegisterScene(LoadingManager.MAIN_LOADER_SCENE, "MainLoader", null);
            // Confirm is ignored here, so after 3 s nothing is loading.
            GameKit.Press("Confirm", 1);
            HostLoop.RunSeconds(3f);
            Assert.False(LoadingManager.instance.isLoading);
            GameKit.Press("Cancel", 1);
            HostLoop.RunSeconds(3f);
            Assert.Equal(LoadingManager.MAIN_MENU_SCENE, SceneManager.GetActiveScene().buildIndex);
            // 3723 s is 1 h, 2 min and 3 s.
            Assert.Equal("1:02:03", DeathScreen.ConvertToTime(3723));
        }
    }
}
