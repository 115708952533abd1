/*
 * Keeps one player's progress and options in memory, writes them to a binary save file and reads
 * them back, and answers progress and affordability questions from that data. Start loads the file
 * first, then builds the tooth-to-powerup table and the powerup lists, and only then works out the
 * hard-mode and noob-tier statics, so both see loaded data. Other code pushes values in through
 * the Store methods, reads them through the Get methods, and calls SaveGameAll or SaveGameData to
 * write. Every write goes through GameData.WriteToBuffer and every load through
 * GameData.ReadFromBuffer, which must list the fields in the same order. A failed load sets
 * saveDataCorrupted, which blocks all later saves until DeleteSaveData clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using System.Collections;

/// <summary>
/// Reached as a singleton through its base class. All saved state sits in the private gameData
/// object; the public flag and list fields are recomputed by the Check methods and are never
/// written to the file.
/// </summary>
public class SavedGameManager : LanteRia.Singleton<SavedGameManager>
{
    /// <summary>
    /// Written as the first Int32 of every save. ReadFromBuffer reads the three tutorial flags only
    /// when the file's version is at least this value, so a field added at the end of the format
    /// needs this raised and its read gated the same way.
    /// </summary>
    private const int SAVE_DATA_VERSION = 15;
    /// <summary>
    /// Files with a version below this are not parsed: ReadFromBuffer keeps the fresh defaults and
    /// resets options, so such a save starts over instead of counting as corrupted.
    /// </summary>
    private const int LOWEST_SUPPORTED_VERSION = 14;
    private const int LOWEST_SUPPORTED_VERSION_SWITCH = 12;

    /// <summary>
    /// Optional. When assigned, Start hides it and SystemIOLoad shows it with corruptedDataMessage
    /// after a failed read.
    /// </summary>
    [SerializeField] private GameObject errorCanvas = null;
    [SerializeField] private Text errorText = null;

    [SerializeField, Multiline(3)] private string outOfSpaceMessage = "YOU HAVE INSUFFICIENT FREE SPACE. PLEASE CLEAR AT LEAST 40.9MB FOR AN EARTHNIGHT SAVE FILE.";
    [SerializeField, Multiline(3)] private string corruptedDataMessage = "SAVE DATA IS CORRUPTED. THE GAME WILL NOT SAVE IF YOU CONTINUE. " +
        "PLEASE CLOSE EARTHNIGHT AND DELETE YOUR SAVE DATA TO CONTINUE SAVING YOUR PROGRESS.";
    [SerializeField, Multiline(3)] private string corruptedSaveMessage = "SAVE DATA IS CORRUPTED. THE GAME WILL NOT SAVE IF YOU CONTINUE. " +
        "PLEASE CLOSE EARTHNIGHT AND DELETE YOUR SAVE DATA TO CONTINUE SAVING YOUR PROGRESS.";

    public ScrapTable scrapTable;
    /// <summary>
    /// 5,242,880 bytes, which is 5 MiB. It is the starting capacity of the write stream and also
    /// the most bytes SystemIOLoad reads from the file, so data past this size would be cut off on
    /// load.
    /// </summary>
    public const int kSaveDataMaxSize = 5242880;
    /// <summary>
    /// The save path is DIR, then the Steam ID when Steam is in use and initialized or
    /// NON_STEAM_DIR otherwise, then FILE_NAME. The path is relative, so it resolves against the
    /// process working directory.
    /// </summary>
    private const string DIR = "Saves/";
    private const string FILE_NAME = "EarthNight.sav";
    private const string NON_STEAM_DIR = "Local/";
    private const string FILE_NAME_PS4 = "EarthNightSave";
    private const string FILE_TITLE_PS4 = "EarthNight Save Data";

    public string GAME_VERSION = "version 1.03";

    /// <summary>
    /// Upper bound for stored water in raw units. The cost checks divide water by 100000 to get
    /// liters, so this cap equals 1000 liters.
    /// </summary>
    [HideInInspector]
    public int maxWater = 100000000;

    /// <summary>
    /// CheckCanAffordTankUpgrade resets this to false at the start of each call, so a true value
    /// from an earlier call never survives a failed check.
    /// </summary>
    [HideInInspector]
    public bool canAffordTankUpgrade = false;
    /// <summary>
    /// Set together with upgradeablePUs by CheckCanAffordPowerupUpgrade, and left as it was when
    /// that method returns early in the main-loader debug case.
    /// </summary>
    [HideInInspector]
    public bool canAffordPowerupUpgrade = false;
    [HideInInspector]
    public bool canAffordPowerupPurchase = false;
    /// <summary>
    /// Copied from the current tank level's forcedUpgrade only when the upgrade is affordable. It
    /// is not reset otherwise, so it keeps its last value.
    /// </summary>
    [HideInInspector]
    public bool forceTankUpgrade = false;

    /// <summary>
    /// Static, so other code can read the last result without this instance; each
    /// DeterminePlayerNoob call overwrites it.
    /// </summary>
    public static NoobTier noobTier;
    /// <summary>
    /// Static copy of the last DetermineHardMode result.
    /// </summary>
    public static bool hardModeUnlocked;

    /// <summary>
    /// Built in Start. Its values are the powerups that both appraiser scans walk, and
    /// DeterminePlayerNoob indexes it by tooth, so it must exist before any of them runs.
    /// </summary>
    public Dictionary<jPowerUpManager.DragonToothType, PowerUpType> toothToPowerupDict;

    [HideInInspector]
    public List<PowerUpType> defaultPUs;
    [HideInInspector]
    public List<PowerUpType> comboPUs;

    /// <summary>
    /// Copy of the dictionary passed to StoreAppraiserPowerupInfo. Both appraiser scans index it
    /// with every value of toothToPowerupDict, so it must be stored, holding all those keys, before
    /// they are called.
    /// </summary>
    private Dictionary<PowerUpType, AppraiserPowerup> appraiserPowerupsDict;
    /// <summary>
    /// Display names collected by CheckCanAffordPowerupUpgrade; each full call clears and refills
    /// it.
    /// </summary>
    [HideInInspector]
    public List<string> upgradeablePUs;
    /// <summary>
    /// Display names collected by CheckCanAffordPowerupPurchase, cleared and refilled the same way.
    /// </summary>
    [HideInInspector]
    public List<string> purchaseablePUs;

    /// <summary>
    /// The single in-memory save record. Store methods write into it, Get methods read from it, and
    /// a load or delete replaces it.
    /// </summary>
    private GameData gameData = new GameData();
    // Set when the save file could not be read: saving stops, as the error message tells the
    // player, until the save is deleted.
    private bool saveDataCorrupted;
    private const float SAVE_WAIT_TIME = 2.0f;

    /// <summary>
    /// Order matters here. LoadGameData fills gameData first, the tables are built next, and only
    /// then do DetermineHardMode and DeterminePlayerNoob run, because the noob check indexes
    /// toothToPowerupDict and both read loaded powerup levels.
    /// </summary>
    void Start()
    {
        if (errorCanvas != null)
        {
            errorCanvas.SetActive(false);
        }
        // Starts from an empty record, so a missing save file leaves the defaults in place;
        // SystemIOLoad replaces it only when a file exists.
        gameData = new GameData();
        upgradeablePUs = new List<string>();
        purchaseablePUs = new List<string>();
        // Loading before the tables are built is fine, because SystemIOLoad reads neither
        // toothToPowerupDict nor the powerup lists.
        LoadGameData();
        toothToPowerupDict = new Dictionary<jPowerUpManager.DragonToothType, PowerUpType>();
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_1_1, PowerUpType.SWORD_LIGHT);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_1_2, PowerUpType.BREAD_LIGHT);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_1_3, PowerUpType.DOUBLE_JUMP);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_1_4, PowerUpType.SWORD_DARK);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_2_1, PowerUpType.BREAD_DARK);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_2_2, PowerUpType.PIXELATE);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_2_3, PowerUpType.SHIELD);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_2_4, PowerUpType.BINOCULARS);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_3_1, PowerUpType.COOKIE);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_4_1, PowerUpType.BOUNCY_BOOTS);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_4_2, PowerUpType.BLACK_WHITE);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_4_3, PowerUpType.SPEED_BOOTS);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_4_4, PowerUpType.SPIKE_BOOTS);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.MOON, PowerUpType.MIND_CONTROL);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.FABERGE, PowerUpType.HOVER);
        toothToPowerupDict.Add(jPowerUpManager.DragonToothType.WORLD_5_1, PowerUpType.CLEAVER);
        defaultPUs = new List<PowerUpType>();
        defaultPUs.Add(PowerUpType.GAUNTLET);
        defaultPUs.Add(PowerUpType.CITY_KEY);
        defaultPUs.Add(PowerUpType.LEAF);
        defaultPUs.Add(PowerUpType.FABERGE1);
        defaultPUs.Add(PowerUpType.FABERGE2);
        defaultPUs.Add(PowerUpType.FABERGE3);
        defaultPUs.Add(PowerUpType.FABERGE_COMPLETE);
        comboPUs = new List<PowerUpType>();
        comboPUs.Add(PowerUpType.LIGHT_DARK);
        comboPUs.Add(PowerUpType.BREAD_LIGHT_DARK);
        comboPUs.Add(PowerUpType.DOUBLE_BOUNCY);
        comboPUs.Add(PowerUpType.DOUBLE_SPIKE);
        comboPUs.Add(PowerUpType.SPIKE_BOUNCY);
        comboPUs.Add(PowerUpType.SPIKE_BOUNCY_DOUBLE);
        comboPUs.Add(PowerUpType.PIXEL_BW);
        comboPUs.Add(PowerUpType.SPEED_BW);
        comboPUs.Add(PowerUpType.SPEED_PIXEL);
        comboPUs.Add(PowerUpType.SPEED_PIXEL_BW);
        DetermineHardMode();
        DeterminePlayerNoob();
    }

    /// <summary>
    /// Builds the same path as SystemIOSave and SystemIOLoad, deletes the file if it is there, then
    /// clears the corrupted flag and reloads. With the file gone the load finds nothing, so
    /// gameData stays empty, options go to defaults, and saving works again.
    /// </summary>
    public void DeleteSaveData()
    {
        string fileDir = NON_STEAM_DIR;
        if (SteamManager.UseSteam && SteamManager.Initialized)
        {
            fileDir = SteamManager.steamID.ToString();
        }
        string dir = DIR + fileDir;
        string saveFile = dir + "/" + FILE_NAME;
        if (Directory.Exists(dir) && File.Exists(saveFile))
        {
            File.Delete(saveFile);
        }
        // Clearing the flag is what lets SystemIOSave write again, since LoadGameData only ever
        // sets it and never clears it.
        saveDataCorrupted = false;
        gameData = new GameData();
        LoadGameData();
    }

    /// <summary>
    /// Sorts the player into three tiers by powerup levels. The result is Noob when any of the four
    /// world 1 powerups is missing or at level 0, MesoNoob when all four are owned but fewer than
    /// two of the four world 2 powerups have a nonzero level, and NotNoob otherwise. Example: world
    /// 1 complete and only SHIELD owned in world 2 gives a count of 1, so MesoNoob; adding
    /// BINOCULARS makes the count 2 and the result NotNoob.
    /// </summary>
    public NoobTier DeterminePlayerNoob()
    {
        noobTier = NoobTier.NotNoob;
        // The four ContainsKey tests name the same powerups that WORLD_1_1 to WORLD_1_4 map to in
        // Start, and || stops at the first missing one. So the indexers after them run only once
        // all four keys exist, and changing only one of the two lists could make an indexer throw.
        if (!gameData.PUStates.ContainsKey(PowerUpType.SWORD_LIGHT) ||
            !gameData.PUStates.ContainsKey(PowerUpType.BREAD_LIGHT) ||
            !gameData.PUStates.ContainsKey(PowerUpType.DOUBLE_JUMP) ||
            !gameData.PUStates.ContainsKey(PowerUpType.SWORD_DARK) ||
            (int)gameData.PUStates[toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_1_1]].ItemLevel == 0 ||
            (int)gameData.PUStates[toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_1_2]].ItemLevel == 0 ||
            (int)gameData.PUStates[toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_1_3]].ItemLevel == 0 ||
            (int)gameData.PUStates[toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_1_4]].ItemLevel == 0)
        {
            noobTier = NoobTier.Noob;
        }
        else
        {
            // World 2 powerups may be absent, so each is checked for presence before its level is
            // read.
            int w2PowerupCount = 0;
            if (gameData.PUStates.ContainsKey(toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_2_1]) &&
                (int)gameData.PUStates[toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_2_1]].ItemLevel != 0)
            {
                w2PowerupCount++;
            }
            if (gameData.PUStates.ContainsKey(toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_2_2]) &&
                (int)gameData.PUStates[toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_2_2]].ItemLevel != 0)
            {
                w2PowerupCount++;
            }
            if (gameData.PUStates.ContainsKey(toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_2_3]) &&
                (int)gameData.PUStates[toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_2_3]].ItemLevel != 0)
            {
                w2PowerupCount++;
            }
            if (gameData.PUStates.ContainsKey(toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_2_4]) &&
                (int)gameData.PUStates[toothToPowerupDict[jPowerUpManager.DragonToothType.WORLD_2_4]].ItemLevel != 0)
            {
                w2PowerupCount++;
            }
            // A count of 0 or 1 gives MesoNoob; 2 or more leaves NotNoob.
            if (w2PowerupCount < 2)
            {
                noobTier = NoobTier.MesoNoob;
            }
        }
        return noobTier;
    }

    /// <summary>
    /// Hard mode counts as unlocked exactly when CLEAVER is in the powerup states at a nonzero
    /// level. The result is returned and also kept in the static hardModeUnlocked.
    /// </summary>
    public bool DetermineHardMode()
    {
        bool isHard = false;
        if (GetPowerUps().ContainsKey(PowerUpType.CLEAVER) && (int)GetPowerUps()[PowerUpType.CLEAVER].ItemLevel != 0)
        {
            isHard = true;
        }
        hardModeUnlocked = isHard;
        return isHard;
    }

    #region Appraiser
    /// <summary>
    /// Copies the dictionary, so entries the caller adds or removes later don't change what the
    /// affordability scans see.
    /// </summary>
    public void StoreAppraiserPowerupInfo(Dictionary<PowerUpType, AppraiserPowerup> powerups)
    {
        appraiserPowerupsDict = new Dictionary<PowerUpType, AppraiserPowerup>(powerups);
    }

    /// <summary>
    /// The entry at the current tank level holds the cost of the next upgrade. The player must meet
    /// its water cost, every tooth cost and every egg cost, and any shortfall returns with the flag
    /// still false. Example: 350000 units is 3.5 liters, so a 3-liter cost passes the water test
    /// and the tooth and egg counts decide.
    /// </summary>
    public void CheckCanAffordTankUpgrade()
    {
        canAffordTankUpgrade = false;
        int currentWaterLevel = GetWaterTankLevel();
        // Returns when no further level exists. With three entries, levels 0 and 1 are checked and
        // level 2 returns here at once.
        if (currentWaterLevel + 1 >= scrapTable.waterTankUpgrades.Count)
        {
            return;
        }
        if (GetWater() / 100000f >= scrapTable.waterTankUpgrades[currentWaterLevel].waterUpgradeCostLiters)
        {
            foreach (TeethUpgradeCost upgradeCost in scrapTable.waterTankUpgrades[currentWaterLevel].teethUpgradeCosts)
            {
                int teethCount = 0;
                // TryGetValue leaves 0 for a tooth type the player has never collected, so any
                // nonzero requirement for that type fails.
                GetDragonTeeth().TryGetValue(upgradeCost.toothType, out teethCount);
                if (teethCount < upgradeCost.number)
                {
                    return;
                }
            }
            foreach (EggUpgradeCost upgradeCost in scrapTable.waterTankUpgrades[currentWaterLevel].eggUpgradeCosts)
            {
                int eggCount = 0;
                // Eggs are keyed by string, so the egg type in the cost must match the stored key
                // exactly; an unmatched key counts as 0.
                GetEggs().TryGetValue(upgradeCost.eggType, out eggCount);
                if (eggCount < upgradeCost.number)
                {
                    return;
                }
            }
            canAffordTankUpgrade = true;
            // Reached only after every cost is met, which is the only time the forced flag is
            // refreshed.
            forceTankUpgrade = scrapTable.waterTankUpgrades[currentWaterLevel].forcedUpgrade;
        }
    }

    /// <summary>
    /// Scans every powerup tied to a dragon tooth, skips those already upgraded, and lists the
    /// display names of those whose upgrade cost is met. The flag ends up true exactly when at
    /// least one name is added.
    /// </summary>
    public void CheckCanAffordPowerupUpgrade()
    {
        // Returns before resetting anything, so in this debug start the flag and list keep their
        // previous values and appraiserPowerupsDict is never indexed.
        if (DebugControlManager.startedInMainLoader)
        {
            return;
        }
        canAffordPowerupUpgrade = false;
        upgradeablePUs.Clear();
        foreach (PowerUpType powerUp in toothToPowerupDict.Values)
        {
            if (!appraiserPowerupsDict[powerUp].upgraded && CheckPowerupUpgrade(appraiserPowerupsDict[powerUp]))
            {
                canAffordPowerupUpgrade = true;
                upgradeablePUs.Add(appraiserPowerupsDict[powerUp].powerupData.displayName);
            }
        }
    }

    /// <summary>
    /// Same shape as the tank check, but the costs come from the powerup's own data: water in
    /// liters, then each tooth cost, then each egg cost. The first shortfall returns false, and an
    /// upgraded powerup is rejected before any cost is read.
    /// </summary>
    public bool CheckPowerupUpgrade(AppraiserPowerup appraiserPowerup)
    {
        if (appraiserPowerup.upgraded)
        {
            return false;
        }
        PowerupData powerupData = appraiserPowerup.powerupData;
        // Water is stored in units of 1/100000 liter, and the float division keeps the fraction,
        // so 150000 units compare as 1.5 liters.
        if (GetWater() / 100000f >= powerupData.waterUpgradeCostLiters)
        {
            foreach (TeethUpgradeCost upgradeCost in powerupData.teethUpgradeCosts)
            {
                int teethCount = 0;
                GetDragonTeeth().TryGetValue(upgradeCost.toothType, out teethCount);
                if (teethCount < upgradeCost.number)
                {
                    return false;
                }
            }
            foreach (EggUpgradeCost upgradeCost in powerupData.eggUpgradeCosts)
            {
                int eggCount = 0;
                GetEggs().TryGetValue(upgradeCost.eggType, out eggCount);
                if (eggCount < upgradeCost.number)
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same scan as CheckCanAffordPowerupUpgrade, filtered on unlocked instead of upgraded and
    /// tested with CheckPowerupPurchase, with the same early return in the debug case.
    /// </summary>
    public void CheckCanAffordPowerupPurchase()
    {
        if (DebugControlManager.startedInMainLoader)
        {
            return;
        }
        canAffordPowerupPurchase = false;
        purchaseablePUs.Clear();
        foreach (PowerUpType powerUp in toothToPowerupDict.Values)
        {
            if (!appraiserPowerupsDict[powerUp].unlocked && CheckPowerupPurchase(appraiserPowerupsDict[powerUp]))
            {
                canAffordPowerupPurchase = true;
                purchaseablePUs.Add(appraiserPowerupsDict[powerUp].powerupData.displayName);
            }
        }
    }

    /// <summary>
    /// A powerup counts as purchasable when it has an entry in the saved states, that entry is at
    /// level 0, its price is above 0, and the player holds at least that many liters. A powerup
    /// with no entry, or one priced at 0, never passes here.
    /// </summary>
    public bool CheckPowerupPurchase(AppraiserPowerup appraiserPowerup)
    {
        jPowerUpManager.PowerUpItem item;
        if (GetPowerUps().TryGetValue(appraiserPowerup.powerupType, out item) &&
            (int)item.ItemLevel == 0 && appraiserPowerup.powerupData.purchaseLiters > 0)
        {
            if (GetWater() / 100000f >= appraiserPowerup.powerupData.purchaseLiters)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Adds, then clamps to 0..maxWater, so a negative amount spends water but never drives it
    /// below 0. Example: 50 units plus -80 gives -30, which is stored as 0.
    /// </summary>
    public void AddWater(int _nWater)
    {
        gameData.water += _nWater;
        gameData.water = Mathf.Clamp(gameData.water, 0, maxWater);
    }

    /// <summary>
    /// Replaces the total outright, with the same 0..maxWater clamp.
    /// </summary>
    public void SetWater(int water)
    {
        gameData.water = Mathf.Clamp(water, 0, maxWater);
    }

    #region Store Data
    /// <summary>
    /// Stores a copy of the dictionary, so entries the caller adds or removes later don't reach
    /// gameData until the next call. SaveGameAll calls this just before writing.
    /// </summary>
    public void StorePowerUps(Dictionary<PowerUpType, jPowerUpManager.PowerUpItem> _PowerUpDict)
    {
        gameData.PUStates = new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>(_PowerUpDict);
    }

    /// <summary>
    /// ToArray takes a snapshot of the list as it is now.
    /// </summary>
    public void StoreInGameUnlocks(List<PowerUpType> _InGameUnlocks)
    {
        gameData.InGameUnlocks = _InGameUnlocks.ToArray();
    }

    public void StoreDragonTeeth(Dictionary<jPowerUpManager.DragonToothType, int> _DragonTeeth)
    {
        gameData.DragonTeeth = new Dictionary<jPowerUpManager.DragonToothType, int>(_DragonTeeth);
    }

    /// <summary>
    /// Unlike the other collection setters, this keeps the caller's dictionary itself, so changes
    /// made later through that reference are what the next save writes.
    /// </summary>
    public void StoreScraps(Dictionary<string, int> _Scraps)
    {
        gameData.Scraps = _Scraps;
    }

    public void StoreEggs(Dictionary<string, int> _Eggs)
    {
        gameData.Eggs = new Dictionary<string, int>(_Eggs);
    }

    public void StoreAppRoomVisits(int _nVisits)
    {
        gameData.numAppRoomVisits = _nVisits;
    }

    public void StoreWaterTankLevel(int level)
    {
        gameData.waterTankLevel = level;
    }

    public void StoreSydTipsMandatoryIndex(int index)
    {
        gameData.sydTipsMandatoryIndex = index;
    }

    public void StoreStanTipsMandatoryIndex(int index)
    {
        gameData.stanTipsMandatoryIndex = index;
    }

    public void StoreSydTipsNoobIndex(int index)
    {
        gameData.sydTipsNoobIndex = index;
    }

    public void StoreStanTipsNoobIndex(int index)
    {
        gameData.stanTipsNoobIndex = index;
    }

    public void StoreSydTipsMesoNoobIndex(int tier)
    {
        gameData.sydTipsMesoNoobIndex = tier;
    }

    public void StoreStanTipsMesoNoobIndex(int index)
    {
        gameData.stanTipsMesoNoobIndex = index;
    }

    public void StoreUniversalTipsIndex(int index)
    {
        gameData.universalTipsIndex = index;
    }

    public void StoreLastTipName(string tipName)
    {
        gameData.lastTipName = tipName;
    }

    /// <summary>
    /// Copies the list, so the caller can keep changing its own queue without affecting the stored
    /// one.
    /// </summary>
    public void StoreTipsQueue(List<string> tipsQueue)
    {
        gameData.queuedTips = new List<string>(tipsQueue);
    }

    /// <summary>
    /// Counts only in memory; the new total reaches the file on the next save.
    /// </summary>
    public void PlusOneKillSyd()
    {
        gameData.dragonKillsAsSyd++;
    }

    public void PlusOneKillStan()
    {
        gameData.dragonKillsAsStan++;
    }

    /// <summary>
    /// Stores a copy; each achievement is written as its Int32 value.
    /// </summary>
    public void StoreAchievements(List<Achievement> _achievements)
    {
        gameData.achievements = new List<Achievement>(_achievements);
    }

    public void StoreHasSeenMoon(bool hasSeenMoon)
    {
        gameData.hasSeenMoon = hasSeenMoon;
    }

    public void StoreHasSeenBelcalis(bool hasSeenBelcalis)
    {
        gameData.hasSeenBelcalis = hasSeenBelcalis;
    }

    public void StoreHasSeenBernice(bool hasSeenBernice)
    {
        gameData.hasSeenBernice = hasSeenBernice;
    }

    public void StoreHasSeenEarthsCore(bool hasSeenEarthsCore)
    {
        gameData.hasSeenEarthsCore = hasSeenEarthsCore;
    }

    public void StoreYagaSweater(bool onShelf)
    {
        gameData.yagaSweaterOnShelf = onShelf;
    }

    public void StoreSydWins(int wins)
    {
        gameData.sydWins = wins;
    }

    public void StoreStanWins(int wins)
    {
        gameData.stanWins = wins;
    }

    public void StoreActiveCharacter(int character)
    {
        gameData.activeCharacter = character;
    }

    public void StoreSydQueueAnimatedLobby(bool b)
    {
        gameData.sydQueueAnimatedLobby = b;
    }

    public void StoreStanQueueAnimatedLobby(bool b)
    {
        gameData.stanQueueAnimatedLobby = b;
    }

    public void StoreMusicStyleOption(int style)
    {
        gameData.musicStyleOption = style;
    }

    public void StoreMusicVolOption(float vol)
    {
        gameData.musicVolOption = vol;
    }

    public void StoreSFXVolOption(float vol)
    {
        gameData.sfxVolOption = vol;
    }

    public void StoreHUDStyleOption(int style)
    {
        gameData.hudStyleOption = style;
    }

    public void StoreGameModeOption(int gameMode)
    {
        gameData.gameModeOption = gameMode;
    }

    public void StoreTankTutorialSeen(bool seen)
    {
        gameData.tankTutorialSeen = seen;
    }

    public void StorePurchaseTutorialSeen(bool seen)
    {
        gameData.purchaseTutorialSeen = seen;
    }

    public void StoreFirstRunComplete(bool complete)
    {
        gameData.firstRunComplete = complete;
    }
    #endregion

    #region Get Data
    /// <summary>
    /// Returns the live dictionary, not a copy, so a caller that changes it also changes what the
    /// next save writes. The affordability and tier checks read it the same way.
    /// </summary>
    public Dictionary<PowerUpType, jPowerUpManager.PowerUpItem> GetPowerUps()
    {
        return gameData.PUStates;
    }

    /// <summary>
    /// Builds a new list from the stored array, so callers can change the result without touching
    /// saved data.
    /// </summary>
    public List<PowerUpType> GetInGameUnlocks()
    {
        List<PowerUpType> unlocks = new List<PowerUpType>();
        foreach (PowerUpType unlock in gameData.InGameUnlocks)
        {
            unlocks.Add(unlock);
        }
        return unlocks;
    }

    /// <summary>
    /// Live dictionary, like GetPowerUps; the cost checks read tooth counts from it.
    /// </summary>
    public Dictionary<jPowerUpManager.DragonToothType, int> GetDragonTeeth()
    {
        return gameData.DragonTeeth;
    }

    public Dictionary<string, int> GetScraps()
    {
        return gameData.Scraps;
    }

    /// <summary>
    /// Live dictionary; the cost checks look up egg counts in it by string key.
    /// </summary>
    public Dictionary<string, int> GetEggs()
    {
        return gameData.Eggs;
    }

    public int GetWater()
    {
        return gameData.water;
    }

    public int GetAppRoomVisits()
    {
        return gameData.numAppRoomVisits;
    }

    public int GetWaterTankLevel()
    {
        return gameData.waterTankLevel;
    }

    public int GetSydTipsMandatoryIndex()
    {
        return gameData.sydTipsMandatoryIndex;
    }

    public int GetStanTipsMandatoryIndex()
    {
        return gameData.stanTipsMandatoryIndex;
    }

    public int GetSydTipsNoobIndex()
    {
        return gameData.sydTipsNoobIndex;
    }

    public int GetStanTipsNoobIndex()
    {
        return gameData.stanTipsNoobIndex;
    }

    public int GetSydTipsMesoNoobIndex()
    {
        return gameData.sydTipsMesoNoobIndex;
    }

    public int GetStanTipsMesoNoobIndex()
    {
        return gameData.stanTipsMesoNoobIndex;
    }

    public int GetUniversalTipsIndex()
    {
        return gameData.universalTipsIndex;
    }

    public string GetLastTipName()
    {
        return gameData.lastTipName;
    }

    /// <summary>
    /// Live list; changes made through it are saved.
    /// </summary>
    public List<string> GetTipsQueue()
    {
        return gameData.queuedTips;
    }

    public int GetDragonKillsSyd()
    {
        return gameData.dragonKillsAsSyd;
    }

    public int GetDragonKillsStan()
    {
        return gameData.dragonKillsAsStan;
    }

    /// <summary>
    /// Sum of both characters' kill counters.
    /// </summary>
    public int GetTotalDragonKills()
    {
        return gameData.dragonKillsAsStan + gameData.dragonKillsAsSyd;
    }

    public List<Achievement> GetAchievements()
    {
        return gameData.achievements;
    }

    public bool GetHasSeenMoon()
    {
        return gameData.hasSeenMoon;
    }

    public bool GetHasSeenBelcalis()
    {
        return gameData.hasSeenBelcalis;
    }

    public bool GetHasSeenBernice()
    {
        return gameData.hasSeenBernice;
    }

    public bool GetHasSeenEarthsCore()
    {
        return gameData.hasSeenEarthsCore;
    }

    public bool GetYagaSweaterOnShelf()
    {
        return gameData.yagaSweaterOnShelf;
    }

    public int GetSydWins()
    {
        return gameData.sydWins;
    }

    public int GetStanWins()
    {
        return gameData.stanWins;
    }

    public int GetActiveCharacter()
    {
        return gameData.activeCharacter;
    }

    public bool GetSydQueueAnimatedLobby()
    {
        return gameData.sydQueueAnimatedLobby;
    }

    public bool GetStanQueueAnimatedLobby()
    {
        return gameData.stanQueueAnimatedLobby;
    }

    public int GetMusicStyleOption()
    {
        return gameData.musicStyleOption;
    }

    public float GetMusicVolOption()
    {
        return gameData.musicVolOption;
    }

    public float GetSFXVolOption()
    {
        return gameData.sfxVolOption;
    }

    public int GetHUDStyleOption()
    {
        return gameData.hudStyleOption;
    }

    public int GetGameModeOption()
    {
        return gameData.gameModeOption;
    }

    public bool GetTankTutorialSeen()
    {
        return gameData.tankTutorialSeen;
    }

    public bool GetPurchaseTutorialSeen()
    {
        return gameData.purchaseTutorialSeen;
    }

    public bool GetFirstRunComplete()
    {
        return gameData.firstRunComplete;
    }
    #endregion

    /// <summary>
    /// Pulls the current unlocks, teeth and powerup states from the powerup manager, and the
    /// character's water, when those instances exist, then writes the file. The character's water
    /// is added to the stored total rather than replacing it, so each call adds that amount again.
    /// </summary>
    public void SaveGameAll()
    {
        if (jPowerUpManager.instance != null)
        {
            StoreInGameUnlocks(jPowerUpManager.instance.InGameUnlocks);
            StoreDragonTeeth(jPowerUpManager.instance.DragonTeeth);
            StorePowerUps(jPowerUpManager.instance.PowerUpDict);
        }
        if (jCharInterface.instance != null)
        {
            AddWater(jCharInterface.instance.water);
        }
        SaveGameData();
    }

    /// <summary>
    /// Wraps the file write so callers don't depend on the storage method.
    /// </summary>
    public void SaveGameData()
    {
        SystemIOSave();
    }

    public void LoadGameData()
    {
        SystemIOLoad();
    }

    /// <summary>
    /// Waits about SAVE_WAIT_TIME seconds, one frame per yield. It counts with unscaledDeltaTime so
    /// the icon still ends while Time.timeScale is 0.
    /// </summary>
    IEnumerator WaitAndEndSaveIcon()
    {
        float t = 0;
        while (t < SAVE_WAIT_TIME)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
        }
        LoadingManager.instance.EndSaveIcon();
    }

    /// <summary>
    /// When the data is corrupted this returns before the icon starts, so nothing is shown and the
    /// existing file is left as it is.
    /// </summary>
    private void SystemIOSave()
    {
        if (saveDataCorrupted)
            return;
        // The save icon is started here and ended by WaitAndEndSaveIcon once the file is written.
        LoadingManager.instance.StartSaveIcon(1f);
        // Set here and again inside WriteToBuffer, so the file always carries SAVE_DATA_VERSION.
        gameData.currentSaveDataVer = SAVE_DATA_VERSION;
        string fileDir = NON_STEAM_DIR;
        if (SteamManager.UseSteam && SteamManager.Initialized)
        {
            fileDir = SteamManager.steamID.ToString();
        }
			
        string dir = DIR + fileDir;
        string saveFile = dir + "/" + FILE_NAME;
        // The first save creates the per-account directory.
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // FileMode.Create truncates an existing file, so each save replaces the whole file; the
        // using block closes it before the icon timer starts.
        using (BinaryWriter writer = new BinaryWriter(File.Open(saveFile, FileMode.Create)))
        {
            writer.Write(gameData.WriteToBuffer());
        }
        // The coroutine runs on this object, so the icon ends only while this component stays
        // active.
        StartCoroutine(WaitAndEndSaveIcon());
    }

    /// <summary>
    /// Any exception while opening or parsing, such as a file cut short, is logged and treated as
    /// corruption: gameData goes back to empty, options go to defaults, saving is blocked, and the
    /// error canvas is shown when assigned. A missing file only resets options.
    /// </summary>
    private void SystemIOLoad()
    {
        string fileDir = NON_STEAM_DIR;
        if (SteamManager.UseSteam && SteamManager.Initialized)
        {
            fileDir = SteamManager.steamID.ToString();
        }
        string dir = DIR + fileDir;
        string saveFile = dir + "/" + FILE_NAME;
        if (Directory.Exists(dir) && File.Exists(saveFile))
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(File.Open(saveFile, FileMode.Open)))
                {
                    // The record is replaced before parsing so ReadFromBuffer appends into empty
                    // collections.
                    gameData = new GameData();
                    // ReadBytes returns fewer bytes when the file is shorter and never more than
                    // kSaveDataMaxSize.
                    gameData.ReadFromBuffer(reader.ReadBytes(kSaveDataMaxSize));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                saveDataCorrupted = true;
                // Discards whatever ReadFromBuffer filled in before it failed, so no half-read
                // record is used.
                gameData = new GameData();
                OptionsSettings.SetDefaults();
                if (errorCanvas != null)
                {
                    if (errorText != null)
                    {
                        errorText.text = corruptedDataMessage;
                    }
                    errorCanvas.SetActive(true);
                }
            }
        }
        else
        {
			// No file means a first run: the record keeps its defaults and only the options are
			// reset.
			OptionsSettings.SetDefaults ();
        }
    }

    #region Game Data Class
    /// <summary>
    /// Holds the whole save in one object. The binary format is just these fields in the fixed
    /// order that WriteToBuffer writes and ReadFromBuffer reads, with no tags or names, so the two
    /// methods must change together.
    /// </summary>
    private class GameData
    {
        /// <summary>
        /// -1 marks a record that has been neither written nor read; both buffer methods set it to
        /// SAVE_DATA_VERSION.
        /// </summary>
        public int currentSaveDataVer = -1;
        public int water;
        public Dictionary<PowerUpType, jPowerUpManager.PowerUpItem> PUStates;
        public Dictionary<jPowerUpManager.DragonToothType, int> DragonTeeth;
        public PowerUpType[] InGameUnlocks;
        public Dictionary<string, int> Scraps;
        public Dictionary<string, int> Eggs;
        public int numAppRoomVisits;
        public int waterTankLevel;
        public int sydTipsMandatoryIndex;
        public int stanTipsMandatoryIndex;
        public int sydTipsNoobIndex;
        public int stanTipsNoobIndex;
        public int sydTipsMesoNoobIndex;
        public int stanTipsMesoNoobIndex;
        public int universalTipsIndex;
        public string lastTipName;
        public List<string> queuedTips;
        public int dragonKillsAsSyd;
        public int dragonKillsAsStan;
        public List<Achievement> achievements;
        public bool hasSeenMoon;
        public bool hasSeenBelcalis;
        public bool hasSeenBernice;
        public bool hasSeenEarthsCore;
        public bool yagaSweaterOnShelf;
        public int sydWins;
        public int stanWins;
        public int activeCharacter;
        public bool sydQueueAnimatedLobby;
        public bool stanQueueAnimatedLobby;
        public int musicStyleOption;
        public float musicVolOption = 1.0f;
        public float sfxVolOption = 1.0f;
        public int hudStyleOption = 0;
        public int gameModeOption = 0;
        public bool tankTutorialSeen = false;
        public bool purchaseTutorialSeen = false;
        public bool firstRunComplete = false;

        /// <summary>
        /// Gives every collection an empty instance and every value its default, so Get methods and
        /// WriteToBuffer never meet a null collection on a fresh record.
        /// </summary>
        public GameData()
        {
            currentSaveDataVer = -1;
            PUStates = new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>();
            DragonTeeth = new Dictionary<jPowerUpManager.DragonToothType, int>();
            InGameUnlocks = new PowerUpType[0];
            Scraps = new Dictionary<string, int>();
            Eggs = new Dictionary<string, int>();
            numAppRoomVisits = 0;
            waterTankLevel = 0;
            sydTipsMandatoryIndex = 0;
            stanTipsMandatoryIndex = 0;
            sydTipsNoobIndex = 0;
            stanTipsNoobIndex = 0;
            sydTipsMesoNoobIndex = 0;
            stanTipsMesoNoobIndex = 0;
            universalTipsIndex = 0;
            lastTipName = string.Empty;
            queuedTips = new List<string>();
            dragonKillsAsSyd = 0;
            dragonKillsAsStan = 0;
            achievements = new List<Achievement>();
            hasSeenMoon = false;
            hasSeenBelcalis = false;
            hasSeenBernice = false;
            hasSeenEarthsCore = false;
            yagaSweaterOnShelf = false;
            sydWins = 0;
            stanWins = 0;
            activeCharacter = 0;
            sydQueueAnimatedLobby = false;
            stanQueueAnimatedLobby = false;
            musicStyleOption = 0;
            musicVolOption = 1.0f;
            sfxVolOption = 1.0f;
            hudStyleOption = 0;
            gameModeOption = 0;
            tankTutorialSeen = false;
            purchaseTutorialSeen = false;
            firstRunComplete = false;
        }

        /// <summary>
        /// Uses the BinaryWriter layout: Int32 and float as 4 little-endian bytes, bool as 1 byte,
        /// and strings with a length prefix. Each collection is written as its count followed by
        /// its entries.
        /// </summary>
        public byte[] WriteToBuffer()
        {
            currentSaveDataVer = SAVE_DATA_VERSION;
            // The starting capacity is the full maximum save size, so the stream does not need to
            // grow for saves below that size.
            MemoryStream memoryStream = new MemoryStream(kSaveDataMaxSize);
            BinaryWriter writer = new BinaryWriter(memoryStream);

            //save data version
            writer.Write(currentSaveDataVer);

            //water
            writer.Write(water);

            //PUStates
            writer.Write(PUStates.Count);
            // Each powerup is three Int32s: type, level and time. The reader rebuilds the item
            // from exactly these three, so any other field of the item is not kept across a save.
            foreach (KeyValuePair<PowerUpType, jPowerUpManager.PowerUpItem> PU in PUStates)
            {
                writer.Write((int)PU.Key);
                writer.Write((int)PU.Value.ItemLevel);
                // The time is cast to int on write and read back with ReadInt32.
                writer.Write((int)PU.Value.PowerupTime);
            }

            //DragonTeeth
            writer.Write(DragonTeeth.Count);
            foreach (KeyValuePair<jPowerUpManager.DragonToothType, int> tooth in DragonTeeth)
            {
                writer.Write((int)tooth.Key);
                writer.Write(tooth.Value);
            }

            //InGameUnlocks
            writer.Write(InGameUnlocks.Length);
            foreach (PowerUpType unlock in InGameUnlocks)
            {
                writer.Write((int)unlock);
            }

            //Scraps
            writer.Write(Scraps.Count);
            foreach (KeyValuePair<string, int> part in Scraps)
            {
                // The string key is written with its length prefix, then its Int32 count; eggs
                // below use the same pair layout.
                writer.Write(part.Key);
                writer.Write(part.Value);
            }

            //Eggs
            writer.Write(Eggs.Count);
            foreach (KeyValuePair<string, int> egg in Eggs)
            {
                writer.Write(egg.Key);
                writer.Write(egg.Value);
            }

            //numAppRoomVisits
            writer.Write(numAppRoomVisits);

            //waterTankLevel
            writer.Write(waterTankLevel);

            //sydTipsIndex
            writer.Write(sydTipsMandatoryIndex);

            //stanTipsIndex
            writer.Write(stanTipsMandatoryIndex);

            //sydTipsIndex
            writer.Write(sydTipsNoobIndex);

            //stanTipsIndex
            writer.Write(stanTipsNoobIndex);

            //sydTipsIndex
            writer.Write(sydTipsMesoNoobIndex);

            //stanTipsIndex
            writer.Write(stanTipsMesoNoobIndex);

            //universalTipsIndex
            writer.Write(universalTipsIndex);

            //lastTipName
            writer.Write(lastTipName);

            //queuedTips
            writer.Write(queuedTips.Count);
            foreach (string tip in queuedTips)
            {
                writer.Write(tip);
            }

            //dragonKillsAsSyd
            writer.Write(dragonKillsAsSyd);

            //dragonKillsAsStan
            writer.Write(dragonKillsAsStan);

            //achievements
            writer.Write(achievements.Count);
            foreach (Achievement achievement in achievements)
            {
                // Achievements are stored by their Int32 value, so changing the enum's numbering
                // changes which achievement an old save refers to.
                writer.Write((int)achievement);
            }

            //hasSeenMoon
            writer.Write(hasSeenMoon);

            //hasSeenBelcalis
            writer.Write(hasSeenBelcalis);

            //hasSeenBernice
            writer.Write(hasSeenBernice);

            //hasSeenEarthsCore
            writer.Write(hasSeenEarthsCore);

            //yagaSweaterOnShelf
            writer.Write(yagaSweaterOnShelf);

            //sydWins
            writer.Write(sydWins);

            //stanWins
            writer.Write(stanWins);

            //activeCharacter
            writer.Write(activeCharacter);

            //sydQueueAnimatedLobby
            writer.Write(sydQueueAnimatedLobby);

            //stanQueueAnimatedLobby
            writer.Write(stanQueueAnimatedLobby);

            //musicStyleOption
            writer.Write(musicStyleOption);

            //musicVolOption
            writer.Write(musicVolOption);

            //sfxVolOption
            writer.Write(sfxVolOption);

            //hudStyleOption
            writer.Write(hudStyleOption);

            //gameModeOption
            writer.Write(gameModeOption);

            //tankTutorialSeen
            writer.Write(tankTutorialSeen);

            //purchaseTutorialSeen
            writer.Write(purchaseTutorialSeen);

            //firstRunComplete
            writer.Write(firstRunComplete);

            writer.Close();

            // GetBuffer returns the stream's whole internal array, which here is at least
            // kSaveDataMaxSize long, so the bytes past the written data go to the file too.
            // ReadFromBuffer reads by position and never looks at them.
            return memoryStream.GetBuffer();
        }

        /// <summary>
        /// Mirrors WriteToBuffer field for field. Reading past the end throws EndOfStreamException,
        /// which SystemIOLoad catches as corruption. OptionsSettings.LoadOptions is called only
        /// after a full read; the early-return path calls SetDefaults instead.
        /// </summary>
        public void ReadFromBuffer(byte[] buffer)
        {
            MemoryStream memoryStream = new MemoryStream(buffer);
            BinaryReader reader = new BinaryReader(memoryStream);

            //save data version check
            int saveDataVer = reader.ReadInt32();
            // Example: a version 13 file stops here with every constructor default and reset
            // options, and is marked current, so the next save writes version 15 over it.
            if (saveDataVer < LOWEST_SUPPORTED_VERSION)
            {
                currentSaveDataVer = SAVE_DATA_VERSION;
                OptionsSettings.SetDefaults();
                reader.Close();
                return;
            }

            //water
            water = reader.ReadInt32();

            //PUStates
            int count = reader.ReadInt32();
            PUStates = new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>();
            for (int i = 0; i < count; i++)
            {
                jPowerUpManager.PowerUpItem item = new jPowerUpManager.PowerUpItem();
                item.PowerUpType = (PowerUpType)reader.ReadInt32();
                item.ItemLevel = (jPowerUpManager.PowerUpItem.UpgradeTier)reader.ReadInt32();
                item.PowerupTime = reader.ReadInt32();
                // Keyed by the type read from the item. Assigning through the indexer means a
                // repeated type keeps its last entry instead of throwing.
                PUStates[item.PowerUpType] = item;
            }

            //DragonTeeth
            count = reader.ReadInt32();
            DragonTeeth = new Dictionary<jPowerUpManager.DragonToothType, int>();
            for (int i = 0; i < count; i++)
            {
                jPowerUpManager.DragonToothType type = (jPowerUpManager.DragonToothType)reader.ReadInt32();
                int countOf = reader.ReadInt32();
                // The same indexer rule applies to teeth: a repeated type keeps the last count.
                DragonTeeth[type] = countOf;
            }

            //InGameUnlocks
            count = reader.ReadInt32();
            // A negative count makes this allocation throw, which also lands in SystemIOLoad's
            // catch.
            InGameUnlocks = new PowerUpType[count];
            for (int i = 0; i < count; i++)
            {
                InGameUnlocks[i] = (PowerUpType)reader.ReadInt32();
            }

            //Scraps
            count = reader.ReadInt32();
            Scraps = new Dictionary<string, int>();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                int countOf = reader.ReadInt32();
                // A repeated scrap name keeps the last count read, and the same holds for eggs
                // below.
                Scraps[key] = countOf;
            }

            //Eggs
            count = reader.ReadInt32();
            Eggs = new Dictionary<string, int>();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                int countOf = reader.ReadInt32();
                Eggs[key] = countOf;
            }

            //numAppRoomVisits
            numAppRoomVisits = reader.ReadInt32();

            //waterTankLevel
            waterTankLevel = reader.ReadInt32();

            //sydTipsIndex
            sydTipsMandatoryIndex = reader.ReadInt32();

            //stanTipsIndex
            stanTipsMandatoryIndex = reader.ReadInt32();

            //sydTipsIndex
            sydTipsNoobIndex = reader.ReadInt32();

            //stanTipsIndex
            stanTipsNoobIndex = reader.ReadInt32();

            //sydTipsIndex
            sydTipsMesoNoobIndex = reader.ReadInt32();

            //stanTipsIndex
            stanTipsMesoNoobIndex = reader.ReadInt32();

            //universalTipsIndex
            universalTipsIndex = reader.ReadInt32();

            //lastTipName
            lastTipName = reader.ReadString();

            //queuedTips
            count = reader.ReadInt32();
            List<string> tips = new List<string>();
            for (int i = 0; i < count; i++)
            {
                tips.Add(reader.ReadString());
            }
            // The tips are read into a temporary list and then copied into a new one, so the
            // stored queue holds exactly the strings read, in file order.
            queuedTips = new List<string>();
            foreach (string s in tips)
            {
                queuedTips.Add(s);
            }

            //dragonKillsAsSyd
            dragonKillsAsSyd = reader.ReadInt32();

            //dragonKillsAsStan
            dragonKillsAsStan = reader.ReadInt32();

            //achievements
            count = reader.ReadInt32();
            // Appends to the list the constructor created; in SystemIOLoad the record is new, so
            // the list starts empty.
            for (int i = 0; i < count; i++)
            {
                Achievement achievement = (Achievement)reader.ReadInt32();
                achievements.Add(achievement);
            }

            //hasSeenMoon
            hasSeenMoon = reader.ReadBoolean();

            //hasSeenBelcalis
            hasSeenBelcalis = reader.ReadBoolean();

            //hasSeenBernice
            hasSeenBernice = reader.ReadBoolean();

            //hasSeenEarthsCore
            hasSeenEarthsCore = reader.ReadBoolean();

            //yagaSweaterOnShelf
            yagaSweaterOnShelf = reader.ReadBoolean();

            //sydWins
            sydWins = reader.ReadInt32();

            //stanWins
            stanWins = reader.ReadInt32();

            //activeCharacter
            activeCharacter = reader.ReadInt32();

            //sydQueueAnimatedLobby
            sydQueueAnimatedLobby = reader.ReadBoolean();

            //stanQueueAnimatedLobby
            stanQueueAnimatedLobby = reader.ReadBoolean();

            //musicStyleOption
            musicStyleOption = reader.ReadInt32();

            //musicVolOption
            musicVolOption = reader.ReadSingle();

            //sfxVolOption
            sfxVolOption = reader.ReadSingle();

            //hudStyleOption
            hudStyleOption = reader.ReadInt32();

            //gameModeOption
            if (saveDataVer >= 13)
            {
                // Every version that gets past the first check is at least 14, so this field is
                // read for all of them.
                gameModeOption = reader.ReadInt32();
            }
            else
            {
                gameModeOption = 0;
            }

            // Example: a version 14 file has no tutorial bytes, so it takes the else branch and
            // all three flags become true, which treats the player as having seen the tutorials
            // and finished a first run.
            if (saveDataVer >= SAVE_DATA_VERSION)
            {
                //tankTutorialSeen
                tankTutorialSeen = reader.ReadBoolean();

                //purchaseTutorialSeen
                purchaseTutorialSeen = reader.ReadBoolean();

                //firstRunComplete
                firstRunComplete = reader.ReadBoolean();
            }
            else
            {
                tankTutorialSeen = true;
                purchaseTutorialSeen = true;
                firstRunComplete = true;
            }

            // Marks the record current, so the next save writes SAVE_DATA_VERSION whatever version
            // was read.
            currentSaveDataVer = SAVE_DATA_VERSION;
            reader.Close();

            // Runs only after the whole record has been read successfully.
            OptionsSettings.LoadOptions();
        }
    }
    #endregion
}
