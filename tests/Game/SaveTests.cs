/*
 * Exercises the save manager in a rebuilt boot scene. Each test resets the game, builds the
 * persistent managers with LoadManagers, changes stored progress, then writes, patches or reloads
 * the save file and asserts what comes back. Levels builds power-up states. PayFor grants exact
 * tooth and egg counts. SetFileVersion rewrites the version at the start of the file. Before each
 * reload the tests call HostLoop.Reset and then load the managers again, so the new managers must
 * rebuild their state from the file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tooth = jPowerUpManager.DragonToothType;
using Tier = jPowerUpManager.PowerUpItem.UpgradeTier;
using PowerUpStates = System.Collections.Generic.Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>;

namespace Tests.Game
{
    public class SaveTests : GameTest
    {
        /// <summary>
        /// Read once from GameKit.SaveFile; the tests check whether the file exists, read its
        /// length and patch its bytes directly.
        /// </summary>
        static readonly string SAVE_FILE = GameKit.SaveFile;

        /// <summary>
        /// Reassigned inside the scene setup on every LoadManagers call, so after a reload it
        /// refers to the icon of the new LoadingManager.
        /// </summary>
        static Image saveIcon;

        /// <summary>
        /// The persistent managers as the boot scene holds them: LoadingManager with its save icon,
        /// SavedGameManager with the scrap table (and the error canvas given). Start loads the save.
        /// </summary>
        static SavedGameManager LoadManagers(GameObject errorCanvas = null)
        {
            GameKit.LoadScene(() =>
            {
                LoadingManager loading = GameKit.Add<LoadingManager>("LoadingManager");
                saveIcon = GameKit.Add<Image>("SaveIcon", loading.transform);
                // Private fields are wired by name through GameKit.Set, the same way as persistent
                // and errorCanvas below.
                GameKit.Set(loading, "saveIcon", saveIcon);
                SavedGameManager save = GameKit.Add<SavedGameManager>("SavedGameManager");
                GameKit.Set(save, "persistent", true);
                save.scrapTable = Program.LoadAsset<ScrapTable>("ScrapTable");
                // errorCanvas defaults to null; only the cut-short test passes one, and it expects
                // the canvas to be active after the failed load.
                GameKit.Set(save, "errorCanvas", errorCanvas);
            });
            // The manager is read back from the static instance rather than from the local built
            // in the setup.
            return SavedGameManager.instance;
        }

        /// <summary>
        /// Builds a dictionary keyed by power-up type; a type given twice keeps the last level, and
        /// no arguments give an empty dictionary.
        /// </summary>
        static PowerUpStates Levels(params (PowerUpType type, Tier level)[] levels)
        {
            var states = new PowerUpStates();
            foreach (var (type, level) in levels)
            {
                states[type] = new jPowerUpManager.PowerUpItem { PowerUpType = type, ItemLevel = level };
            }
            return states;
        }

        // G4
        [Fact]
        public void Progress_saved_with_the_save_icon_is_read_back_by_the_next_start()
        {
            GameKit.Reset();
            SavedGameManager save = LoadManagers();
            // Before anything is saved, the icon is fully transparent.
            Assert.Equal(0f, saveIcon.color.a);

            save.SetWater(250000);
            save.StoreDragonTeeth(new Dictionary<Tooth, int> { { Tooth.WORLD_1_1, 2 } });
            save.StoreEggs(new Dictionary<string, int> { { "space", 1 } });
            save.StorePowerUps(Levels((PowerUpType.SHIELD, Tier.UPGRADED)));
            save.StoreFirstRunComplete(true);
            OptionsSettings.hudStyle = HUDStyle.Pro;
            OptionsSettings.StoreOptions();
            // The file is written at once, and the icon then fades in and out again over the
            // following seconds.
            save.SaveGameAll();

            Assert.True(File.Exists(SAVE_FILE));
            // The icon is opaque at 1.1 s and transparent again by 3.2 s in total.
            HostLoop.RunSeconds(1.1f);
            Assert.Equal(1f, saveIcon.color.a);
            HostLoop.RunSeconds(2.1f);
            Assert.Equal(0f, saveIcon.color.a);

            HostLoop.Reset();
            // Changes the in-memory style so that only the reload can bring back Pro.
            OptionsSettings.hudStyle = HUDStyle.Regular;
            save = LoadManagers();

            Assert.Equal(250000, save.GetWater());
            Assert.Equal(2, save.GetDragonTeeth()[Tooth.WORLD_1_1]);
            Assert.Equal(1, save.GetEggs()["space"]);
            Assert.Equal(Tier.UPGRADED, save.GetPowerUps()[PowerUpType.SHIELD].ItemLevel);
            Assert.True(save.GetFirstRunComplete());
            Assert.Equal(HUDStyle.Pro, OptionsSettings.hudStyle);
        }

        [Fact]
        public void Older_saves_are_read_from_version_14_and_dropped_below_it_and_delete_resets()
        {
            GameKit.Reset();
            SavedGameManager save = LoadManagers();
            save.SetWater(1000);
            OptionsSettings.gameMode = GameMode.AssistMode;
            OptionsSettings.StoreOptions();
            save.SaveGameData();

            // Version 14 has no tutorial flags: its player has played, so they count as seen.
            SetFileVersion(14);
            HostLoop.Reset();
            save = LoadManagers();
            Assert.Equal(1000, save.GetWater());
            Assert.True(save.GetTankTutorialSeen() && save.GetPurchaseTutorialSeen() && save.GetFirstRunComplete());
            Assert.Equal(GameMode.AssistMode, OptionsSettings.gameMode);

            // Below version 14 nothing is read: water, the first-run flag and the game mode all
            // return to their defaults.
            SetFileVersion(13);
            HostLoop.Reset();
            save = LoadManagers();
            Assert.Equal(0, save.GetWater());
            Assert.False(save.GetFirstRunComplete());
            Assert.Equal(GameMode.Normal, OptionsSettings.gameMode);

            save.SetWater(1000);
            save.SaveGameData();
            OptionsSettings.gameMode = GameMode.HardMode;
            // The game mode was set after the last save, yet deleting still resets it along with
            // the water and removes the file.
            save.DeleteSaveData();
            Assert.False(File.Exists(SAVE_FILE));
            Assert.Equal(0, save.GetWater());
            Assert.Equal(GameMode.Normal, OptionsSettings.gameMode);
        }

        [Fact]
        public void A_save_cut_short_starts_from_defaults_shows_the_error_and_is_kept_until_deleted()
        {
            GameKit.Reset();
            SavedGameManager save = LoadManagers();
            save.SetWater(1000);
            save.SaveGameData();
            // Only the version is left: the water that follows is missing.
            File.WriteAllBytes(SAVE_FILE, File.ReadAllBytes(SAVE_FILE)[..4]);

            HostLoop.Reset();
            GameObject errorCanvas = new GameObject("Error Canvas");
            save = LoadManagers(errorCanvas);
            // After the failed read, the given error canvas is active, the water is at its default
            // and the tooth-to-power-up map is still built.
            Assert.True(errorCanvas.activeSelf);
            Assert.Equal(0, save.GetWater());
            Assert.NotNull(save.toothToPowerupDict);

            save.SaveGameData();
            // A save after the failed load leaves the cut-short file at its 4 bytes; only after
            // DeleteSaveData does the next save write a file again.
            Assert.Equal(4, new FileInfo(SAVE_FILE).Length);
            save.DeleteSaveData();
            save.SaveGameData();
            Assert.True(File.Exists(SAVE_FILE));
        }

        /// <summary>
        /// Each dictionary holds only the listed types with their cost numbers; a type listed twice
        /// keeps the last number.
        /// </summary>
        static void PayFor(SavedGameManager save, List<TeethUpgradeCost> teeth, List<EggUpgradeCost> eggs)
        {
            var owned = new Dictionary<Tooth, int>();
            teeth.ForEach(cost => owned[cost.toothType] = cost.number);
            save.StoreDragonTeeth(owned);
            var ownedEggs = new Dictionary<string, int>();
            eggs.ForEach(cost => ownedEggs[cost.eggType] = cost.number);
            save.StoreEggs(ownedEggs);
        }

        /// <summary>
        /// BitConverter writes the version in the machine's byte order over the first four bytes;
        /// the rest of the file stays as it is.
        /// </summary>
        static void SetFileVersion(int version)
        {
            byte[] bytes = File.ReadAllBytes(SAVE_FILE);
            System.BitConverter.GetBytes(version).CopyTo(bytes, 0);
            File.WriteAllBytes(SAVE_FILE, bytes);
        }

        [Fact]
        public void Noob_tier_and_hard_mode_follow_the_stored_power_up_levels()
        {
            GameKit.Reset();
            SavedGameManager save = LoadManagers();
            // With no power-ups stored, the player counts as Noob.
            Assert.Equal(NoobTier.Noob, save.DeterminePlayerNoob());

            // World 1's four tooth rewards, one still locked.
            save.StorePowerUps(Levels((PowerUpType.SWORD_LIGHT, Tier.BASE), (PowerUpType.BREAD_LIGHT, Tier.BASE),
                (PowerUpType.DOUBLE_JUMP, Tier.BASE), (PowerUpType.SWORD_DARK, Tier.LOCKED)));
            Assert.Equal(NoobTier.Noob, save.DeterminePlayerNoob());

            // Unlocking the fourth World 1 reward and adding an upgraded shield lifts the tier to
            // MesoNoob.
            save.GetPowerUps()[PowerUpType.SWORD_DARK].ItemLevel = Tier.BASE;
            save.GetPowerUps()[PowerUpType.SHIELD] = new jPowerUpManager.PowerUpItem { ItemLevel = Tier.UPGRADED };
            Assert.Equal(NoobTier.MesoNoob, save.DeterminePlayerNoob());

            save.GetPowerUps()[PowerUpType.PIXELATE] = new jPowerUpManager.PowerUpItem { ItemLevel = Tier.BASE };
            // A stored pixelate lifts the tier to NotNoob, and the result is also kept in the
            // static noobTier.
            Assert.Equal(NoobTier.NotNoob, save.DeterminePlayerNoob());
            Assert.Equal(NoobTier.NotNoob, SavedGameManager.noobTier);

            // Hard mode stays locked until a cleaver is stored; the result is also kept in the
            // static hardModeUnlocked.
            Assert.False(save.DetermineHardMode());
            save.GetPowerUps()[PowerUpType.CLEAVER] = new jPowerUpManager.PowerUpItem { ItemLevel = Tier.BASE };
            Assert.True(save.DetermineHardMode());
            Assert.True(SavedGameManager.hardModeUnlocked);
        }

        [Fact]
        public void The_appraiser_offers_only_what_the_saved_water_teeth_and_eggs_pay_for()
        {
            GameKit.Reset();
            SavedGameManager save = LoadManagers();
            ScrapTable table = save.scrapTable;

            // Exactly the teeth, eggs and water that tank level 0 costs, less one unit of water.
            TankUpgradeCost tank = table.waterTankUpgrades[0];
            PayFor(save, tank.teethUpgradeCosts, tank.eggUpgradeCosts);
            // Water is counted at 100000 units per liter, so a cost of 2.5 liters needs 250000
            // units; the value here is one unit short.
            save.SetWater((int)(tank.waterUpgradeCostLiters * 100000) - 1);
            save.CheckCanAffordTankUpgrade();
            Assert.False(save.canAffordTankUpgrade);
            save.AddWater(1);
            save.CheckCanAffordTankUpgrade();
            Assert.True(save.canAffordTankUpgrade);
            // At the last tank level no upgrade is offered, even though the same resources were
            // enough a moment before.
            save.StoreWaterTankLevel(table.waterTankUpgrades.Count - 1);
            save.CheckCanAffordTankUpgrade();
            Assert.False(save.canAffordTankUpgrade);

            // The shelves hand over one power-up per tooth reward.
            var shelf = new Dictionary<PowerUpType, AppraiserPowerup>();
            PowerUpStates states = Levels();
            // One shelf item for each value in toothToPowerupDict, and every one of them starts
            // LOCKED.
            foreach (PowerUpType type in save.toothToPowerupDict.Values)
            {
                AppraiserPowerup item = GameKit.Add<AppraiserPowerup>(type.ToString());
                item.powerupType = type;
                item.powerupData = table.powerupDataByType[type];
                shelf[type] = item;
                states[type] = new jPowerUpManager.PowerUpItem { PowerUpType = type, ItemLevel = Tier.LOCKED };
            }
            save.StorePowerUps(states);
            save.StoreAppraiserPowerupInfo(shelf);

            // The sword's price buys it; its upgrade wants its teeth and eggs as well.
            PowerupData sword = table.powerupDataByType[PowerUpType.SWORD_LIGHT];
            // Teeth and eggs are emptied so that the purchase check rests on water alone.
            save.StoreDragonTeeth(new Dictionary<Tooth, int>());
            save.StoreEggs(new Dictionary<string, int>());
            // The water covers the larger of the sword's purchase price and its upgrade water
            // price, so only the missing teeth and eggs can hold back the upgrade.
            save.SetWater((int)(Mathf.Max(sword.purchaseLiters, sword.waterUpgradeCostLiters) * 100000));
            save.CheckCanAffordPowerupPurchase();
            Assert.True(save.canAffordPowerupPurchase);
            Assert.Contains(sword.displayName, save.purchaseablePUs);
            save.CheckCanAffordPowerupUpgrade();
            Assert.DoesNotContain(sword.displayName, save.upgradeablePUs);
            PayFor(save, sword.teethUpgradeCosts, sword.eggUpgradeCosts);
            save.CheckCanAffordPowerupUpgrade();
            Assert.True(save.canAffordPowerupUpgrade);
            Assert.Contains(sword.displayName, save.upgradeablePUs);
        }
    }
}
