/*
 * Keeps the player's powerups, with each type's unlock tier, how many pickups are stacked, and a
 * remaining-time countdown, and also keeps the tally of dragon teeth. Start applies inspector
 * defaults, then saved data, and registers every item that is not LOCKED in InstancedPowerUps,
 * which the timer, check and pickup methods all read. PickupPowerup scores an item and routes
 * boot, juice, sword and bread types to handlers. Each handler merges the new ability with those
 * already active into one combined type, clears the family unless that type is active, and calls
 * SetPowerUp with the carried-over time. Update ticks the timers down, drives the countdown
 * feedback and calls OnPowerupEnd to undo character effects.
 */
using UnityEngine;
using System.Collections.Generic;
using LanteRia;

public class jPowerUpManager : Singleton<jPowerUpManager> {
    /// <summary>
    /// Inspector fields set up a catalogue entry. The auto-properties hold per-level runtime state,
    /// which Unity does not serialize, so it starts at default values each session.
    /// </summary>
    [System.Serializable]
    public class PowerUpItem {
        /// <summary>
        /// SetDefaults turns BASE into LOCKED outside the level editor, and Start skips LOCKED
        /// items when filling InstancedPowerUps. UnlockPowerup raises LOCKED or DEFAULT_ON to BASE,
        /// and UpgradePowerup raises BASE to UPGRADED. An UPGRADED item gets upgradeTime extra
        /// seconds on every activation. DEFAULT_ON is left alone by SetDefaults, so it is
        /// registered from the start.
        /// </summary>
        public enum UpgradeTier {
            LOCKED,
            BASE,
            UPGRADED,
            DEFAULT_ON
        }
        /// <summary>
        /// Key used in every dictionary lookup. When two entries share a type, the later entry wins
        /// in PowerUpDict and InstancedPowerUps.
        /// </summary>
        public PowerUpType PowerUpType;
        public UpgradeTier ItemLevel;
        /// <summary>
        /// Seconds granted by one pickup. SetPowerUp adds this to any carried-over time.
        /// </summary>
        public float PowerupTime = 10f;

        /// <summary>
        /// Remaining seconds, not a timestamp. Update subtracts Time.deltaTime while it is positive
        /// and ends the powerup when it reaches zero.
        /// </summary>
        public float ActiveTill { get; set; }
        /// <summary>
        /// True from the first activation until the timer runs out or SetPowerUp removes the last
        /// instance.
        /// </summary>
        public bool MyActive { get; set; }
        /// <summary>
        /// Count of stacked pickups. SetPowerUp increments it on each activation and decrements it
        /// on removal, except that SHIELD drops straight to zero.
        /// </summary>
        public int NumItems { get; set; }
        /// <summary>
        /// True while the under-four-seconds warning is showing, so Update starts or cancels the UI
        /// feedback only once per crossing.
        /// </summary>
        public bool MyCountdown { get; set; }
    }

    /// <summary>
    /// Extra seconds for UPGRADED items. With PowerupTime 10 and the default of 2, a fresh
    /// activation lasts 12 seconds.
    /// </summary>
    [SerializeField] float upgradeTime = 2;

    /// <summary>
    /// Used as the key of DragonTeeth and mapped to an inventory sprite name by
    /// ToothTypeToSpriteName.
    /// </summary>
    public enum DragonToothType {
        // WORLD_1_X is teeth for Thermorex, the giant dump truck
        // WORLD_2_X is teeth for Mesomorph, the giant human, with eye things coming out
        // WORLD_3_X is teeth for Chemorex, a giant tube-like thing with spikes
        // WORLD_4_X is teeth for Carnimortis, a metal robot thing (orangey red goo in its head)
        // WORLD_5_X is teeth for Omniraptor, the square thing with a missing head, parts randomly attached (one piece is faceted gemstone like)
        // WORLD_6_X is teeth for Megapetal, a giant flower
        // multiple teeth from each dragon can be collected, the more teeth, the bigger the rewards            
        WORLD_1_1,
        WORLD_1_2,
        WORLD_1_3,
        WORLD_1_4,
        WORLD_2_1,
        WORLD_2_2,
        WORLD_2_3,
        WORLD_2_4,
        WORLD_3_1,
        WORLD_4_1,
        WORLD_4_2,
        WORLD_4_3,
        WORLD_4_4,
        WORLD_5_1,
        WORLD_6_1,
        FABERGE,
        MOON,
    }

    /// <summary>
    /// Inspector catalogue of all powerups. LoadSavedData rebuilds it from the save, and the lock
    /// and upgrade queries search it linearly. After Start, InstancedPowerUps holds these same item
    /// objects, so timer changes made through either are visible in both.
    /// </summary>
    public PowerUpItem[] PowerUpList = new PowerUpItem[]{};
    /// <summary>
    /// Mirror of the catalogue keyed by type. SetDefaults fills it, and a non-empty save replaces
    /// it outright with the saved dictionary.
    /// </summary>
    public Dictionary <PowerUpType, PowerUpItem> PowerUpDict;
    /// <summary>
    /// Same seven boot types as bootPowerups. Only CheckRainbowBoots iterates this array.
    /// </summary>
    private PowerUpType[] boots = new PowerUpType[]
    {
        PowerUpType.DOUBLE_BOUNCY,
        PowerUpType.DOUBLE_JUMP,
        PowerUpType.BOUNCY_BOOTS,
        PowerUpType.SPIKE_BOOTS,
        PowerUpType.DOUBLE_SPIKE,
        PowerUpType.SPIKE_BOUNCY,
        PowerUpType.SPIKE_BOUNCY_DOUBLE
    };
    /// <summary>
    /// Tooth count per type, filled from the save or by GiveTooth and reduced by SpendTooth.
    /// </summary>
    public Dictionary <DragonToothType, int> DragonTeeth;
    /// <summary>
    /// Overwritten by LoadSavedData outside the level editor.
    /// </summary>
    public List<PowerUpType> InGameUnlocks;
    /// <summary>
    /// Only registered, non-locked items live here. SetPowerUp ignores any type that is missing, so
    /// a powerup has to be unlocked before it can activate.
    /// </summary>
    [HideInInspector]
    public Dictionary <PowerUpType, PowerUpItem> InstancedPowerUps;
    /// <summary>
    /// Boot family, iterated to find the longest remaining boot time and to clear all boots.
    /// </summary>
    private HashSet<PowerUpType> bootPowerups;
    /// <summary>
    /// Juice family, used the same way as bootPowerups for the pixel, black-and-white and speed
    /// types.
    /// </summary>
    private HashSet<PowerUpType> juicePowerups;
    /// <summary>
    /// Per-type pickup sounds, copied into powerupSFXDict at Start. Each type may appear only once,
    /// because Dictionary.Add throws on a duplicate key.
    /// </summary>
    [SerializeField]
    List<PowerupSFX> pickupSFX;
    /// <summary>
    /// Only types listed here are added to the Inventory when picked up.
    /// </summary>
    [SerializeField]
    List<PowerUpType> inventoryPowerups;

    /// <summary>
    /// One inspector row pairing a powerup type with a pickup clip and its playback volume.
    /// </summary>
    [System.Serializable]
    public class PowerupSFX {
        public PowerUpType powerupType;
        public AudioClip clip;
        public float volume = 1f;
    }

    /// <summary>
    /// Lookup built from pickupSFX. A type without an entry falls back to the default pickup sound.
    /// </summary>
    Dictionary<PowerUpType, SoundSettings.SFX> powerupSFXDict;

    /// <summary>
    /// SetDefaults raises these types to UPGRADED, but only while the game state is LevelEditor.
    /// </summary>
    [Header("UPGRADES - REMOVE THIS FOR FINAL GAME")]
    [SerializeField]
    List<PowerUpType> levelEditorUpgrades;

    /// <summary>
    /// The dictionaries are created before SetDefaults because it writes PowerUpDict. SetDefaults
    /// runs before LoadSavedData so that saved tiers replace the defaults. InstancedPowerUps is
    /// filled last, so it reflects whichever PowerUpList ended up in place.
    /// </summary>
    void Start()
    {
        // Init level-specific variables
        InGameUnlocks = new List<PowerUpType>();
        InstancedPowerUps = new Dictionary<PowerUpType, PowerUpItem>();
        DragonTeeth = new Dictionary<DragonToothType, int>();
        PowerUpDict = new Dictionary<PowerUpType, PowerUpItem>();
        powerupSFXDict = new Dictionary<PowerUpType, SoundSettings.SFX>();

        // Init game-object-specific variables
        SetDefaults();

        // The level editor skips the save, keeping the inspector tiers and the editor upgrades.
        if(LoadingManager.CurrentGameState != GameState.LevelEditor)
            LoadSavedData();
		
        foreach(PowerUpItem item in PowerUpList)
        {
            // LOCKED items stay unregistered until UnlockPowerup adds them.
            if(item.ItemLevel != PowerUpItem.UpgradeTier.LOCKED)
                InstancedPowerUps[item.PowerUpType] = item;
        }

        foreach(PowerupSFX item in pickupSFX)
        {
            powerupSFXDict.Add(item.powerupType, new SoundSettings.SFX(item.clip, item.volume));
        }

        bootPowerups = new HashSet<PowerUpType>();
        bootPowerups.Add(PowerUpType.BOUNCY_BOOTS);
        bootPowerups.Add(PowerUpType.DOUBLE_BOUNCY);
        bootPowerups.Add(PowerUpType.DOUBLE_JUMP);
        bootPowerups.Add(PowerUpType.DOUBLE_SPIKE);
        bootPowerups.Add(PowerUpType.SPIKE_BOOTS);
        bootPowerups.Add(PowerUpType.SPIKE_BOUNCY);
        bootPowerups.Add(PowerUpType.SPIKE_BOUNCY_DOUBLE);

        juicePowerups = new HashSet<PowerUpType>();
        juicePowerups.Add(PowerUpType.BLACK_WHITE);
        juicePowerups.Add(PowerUpType.PIXELATE);
        juicePowerups.Add(PowerUpType.PIXEL_BW);
        juicePowerups.Add(PowerUpType.SPEED_BOOTS);
        juicePowerups.Add(PowerUpType.SPEED_BW);
        juicePowerups.Add(PowerUpType.SPEED_PIXEL);
        juicePowerups.Add(PowerUpType.SPEED_PIXEL_BW);
    }

    /// <summary>
    /// Remembers whether the countdown sounds were paused, so that pause and unpause each fire once
    /// per transition instead of every frame.
    /// </summary>
    bool paused = false;

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, timers freeze when the level manager is missing or
    /// loading outside the editor, or while LoadingManager is loading, or while loading to a world,
    /// or when the UI is paused.
    /// </summary>
    void Update()
    {
        if ((jLevelManager.m_Instance == null || jLevelManager.m_Instance.isLoading) && LoadingManager.CurrentGameState != GameState.LevelEditor ||
            LoadingManager.instance.isLoading || LoadingManager.instance.isLoadingToWorld || jUIControl.m_Instance.bPause)
        {
            if(!paused)
            {
                paused = true;
                jUIPowerUpManager.m_instance.PauseCountdownSFX();
            }
            return;
        }
        if (paused)
        {
            paused = false;
            jUIPowerUpManager.m_instance.UnPauseCountdownSFX();
        }

        // Manage powerup timer
        foreach (var item in InstancedPowerUps.Values)
        {
            if (item.MyActive)
            {
                // The decrement only happens while the timer is positive. The expiry check then
                // runs in the same frame: with 0.01 left and a deltaTime of 0.016 the timer goes
                // to -0.006, is clamped to 0, deactivates and calls OnPowerupEnd.
                if (item.ActiveTill > 0f)
                    item.ActiveTill -= Time.deltaTime;
                if (item.ActiveTill <= 0f)
                {
                    item.ActiveTill = 0;
                    item.MyActive = false;
                    item.MyCountdown = false;
                    OnPowerupEnd(item.PowerUpType);
                    // An expired item skips the countdown logic below, since its flag has just
                    // been cleared.
                    continue;
                }
                
                // Starts the warning when fewer than four seconds remain. If a later pickup lifts
                // the timer back to four or more, for example 3.5 plus 10 giving 13.5, the warning
                // is cancelled.
                if(!item.MyCountdown)
                {
                    if(item.ActiveTill < 4f)
                    {
                        item.MyCountdown = true;
                        jUIPowerUpManager.m_instance.PowerupCountdownFeedback(item.PowerUpType);
                    }
                }
                else if(item.ActiveTill >= 4f)
                {
                    item.MyCountdown = false;
                    jUIPowerUpManager.m_instance.CancelCountdownFeedback(item.PowerUpType);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing for types absent from InstancedPowerUps. With _state false it removes one
    /// instance. With _state true it activates or extends the timer and bumps NumItems. Timer
    /// expiry is handled by Update, which is the only place OnPowerupEnd is called.
    /// </summary>
    public void SetPowerUp(PowerUpType powerupType, bool _state, float addTime = 0f)
    {
        if (InstancedPowerUps.ContainsKey(powerupType))
        {
            PowerUpItem myPowerUp = InstancedPowerUps[powerupType];
            if (!_state)
            {
                // If the powerup is not being activated, remove an instance of it
                if (myPowerUp.NumItems > 0)
                {
                    // A shield is removed whole: any count drops to zero at once.
                    if(powerupType == PowerUpType.SHIELD)
                    {
                        myPowerUp.NumItems = 0;
                    }
                    else
                    {
                        myPowerUp.NumItems--;
                    }
                }
                // Once nothing is held the item is fully reset. This also tidies a count that was
                // already zero, which lets DisablePowerUp's loop finish.
                if (myPowerUp.NumItems <= 0)
                {
                    myPowerUp.MyActive = false;
					myPowerUp.MyCountdown = false;
                    myPowerUp.ActiveTill = 0;
                    myPowerUp.NumItems = 0;
                }
            }
            else
            {
                // If the powerup is being activated, do various checks
                if (myPowerUp.MyActive)
                {
                    // On an active item, a pickup extends the timer and any character effects set
                    // up at first activation stay in place.
                    float oldPowerUpTime = myPowerUp.ActiveTill;

                    myPowerUp.NumItems++;
                    // With no carried-over time the pickup stacks: 6 seconds left plus a
                    // PowerupTime of 10 gives 16. A non-zero addTime replaces the timer with
                    // PowerupTime plus addTime, which the family pickups use, passing the family's
                    // remaining time.
                    if(addTime == 0f)
                    {
                        myPowerUp.ActiveTill += myPowerUp.PowerupTime;
                    }
                    else
                    {
                        myPowerUp.ActiveTill = myPowerUp.PowerupTime + addTime;
                    }
                    if(myPowerUp.ItemLevel == PowerUpItem.UpgradeTier.UPGRADED)
                    {
                        myPowerUp.ActiveTill += upgradeTime;
                    }
                }
                else
                {
                    // If the powerup is not already active:
                    // rest the timer, and activate it
                    myPowerUp.MyActive = true;
                    // A fresh activation gets PowerupTime plus any carried-over time, for example
                    // 10 plus 3 seconds left on a replaced sword gives 13.
                    myPowerUp.ActiveTill = myPowerUp.PowerupTime + addTime;
                    if(myPowerUp.ItemLevel == PowerUpItem.UpgradeTier.UPGRADED)
                    {
                        myPowerUp.ActiveTill += upgradeTime;
                    }
                    // The three FABERGE pieces get no UI slot, and the slot is also skipped when
                    // there is no UI manager.
                    if (powerupType != PowerUpType.FABERGE1 && powerupType != PowerUpType.FABERGE2 && powerupType != PowerUpType.FABERGE3 && jUIPowerUpManager.m_instance != null)
                        jUIPowerUpManager.m_instance.AddPowerUp(InstancedPowerUps[powerupType]);

                    myPowerUp.NumItems++;
                    // Sound and character effects run only here, on first activation, and not when
                    // an active powerup is extended.
                    CustomActionsNewPickup(powerupType);
                }
            }
        }
    }

    /// <summary>
    /// Same seven types as bootPowerups, written as comparisons, so membership does not depend on
    /// Start having built the set.
    /// </summary>
    public bool IsBoot(PowerUpType powerUpType)
    {
        return (powerUpType == PowerUpType.BOUNCY_BOOTS ||
            powerUpType == PowerUpType.DOUBLE_BOUNCY ||
            powerUpType == PowerUpType.DOUBLE_JUMP ||
            powerUpType == PowerUpType.DOUBLE_SPIKE ||
            powerUpType == PowerUpType.SPIKE_BOOTS ||
            powerUpType == PowerUpType.SPIKE_BOUNCY ||
            powerUpType == PowerUpType.SPIKE_BOUNCY_DOUBLE);
    }

    /// <summary>
    /// Same seven types as juicePowerups, with the same independence from Start.
    /// </summary>
    public bool IsJuice(PowerUpType powerUpType)
    {
        return (powerUpType == PowerUpType.BLACK_WHITE ||
            powerUpType == PowerUpType.PIXELATE ||
            powerUpType == PowerUpType.PIXEL_BW ||
            powerUpType == PowerUpType.SPEED_BOOTS ||
            powerUpType == PowerUpType.SPEED_BW ||
            powerUpType == PowerUpType.SPEED_PIXEL ||
            powerUpType == PowerUpType.SPEED_PIXEL_BW);
    }

    /// <summary>
    /// Changes the inspector-assigned items in place. Outside the editor, BASE entries drop to
    /// LOCKED until saved data or UnlockPowerup raises them. In the editor, BASE stays and listed
    /// types become UPGRADED. Every item is then mirrored into PowerUpDict.
    /// </summary>
    public void SetDefaults()
    {
        foreach (PowerUpItem item in PowerUpList)
        {
            if (item.ItemLevel == PowerUpItem.UpgradeTier.BASE)
            {
                if(LoadingManager.CurrentGameState != GameState.LevelEditor)
                    item.ItemLevel = PowerUpItem.UpgradeTier.LOCKED;
            }

            if (LoadingManager.CurrentGameState == GameState.LevelEditor)
            {
                // if powerup is in the "LevelEditorUpgrade" List
                // set it to upgraded
                if (levelEditorUpgrades.Contains(item.PowerUpType))
				{
                    item.ItemLevel = PowerUpItem.UpgradeTier.UPGRADED;
				}
            }

            PowerUpDict[item.PowerUpType] = item;
        }
    }

    /// <summary>
    /// An empty saved powerup dictionary keeps the inspector catalogue. Otherwise the catalogue is
    /// rebuilt in dictionary enumeration order with fresh items that copy only the type, tier and
    /// time, so runtime state starts cleared. Unlocks and teeth are always taken from the save.
    /// </summary>
    void LoadSavedData()
    {
        Dictionary<PowerUpType, PowerUpItem> powerups = SavedGameManager.instance.GetPowerUps();
        if (powerups.Count > 0)
        {
            PowerUpDict = powerups;
            
            PowerUpList = new PowerUpItem[PowerUpDict.Count];
            int i = 0;
            foreach (KeyValuePair<PowerUpType, PowerUpItem> kvPair in PowerUpDict)
            {
                PowerUpList[i] = new PowerUpItem();
                PowerUpList[i].PowerUpType = kvPair.Key;
                PowerUpList[i].ItemLevel = kvPair.Value.ItemLevel;
                PowerUpList[i].PowerupTime = kvPair.Value.PowerupTime;
                i++;
            }
        }
        InGameUnlocks = SavedGameManager.instance.GetInGameUnlocks();
        DragonTeeth = SavedGameManager.instance.GetDragonTeeth();
    }

    /// <summary>
    /// Adds _nQuantity teeth, creating the dictionary if it is null. The score and the inventory
    /// entry use one day's value per call, whatever the quantity. In the level editor that value is
    /// fixed at 1000.
    /// </summary>
    public void GiveTooth(DragonToothType _toothType, int _nQuantity = 1)
    {
        if (DragonTeeth == null)
        {
            DragonTeeth = new Dictionary<DragonToothType, int>();
            DragonTeeth[_toothType] = _nQuantity;
        }
        else
        {
            int quantity;
            if (DragonTeeth.TryGetValue(_toothType, out quantity))
            {
                DragonTeeth[_toothType] = quantity + _nQuantity;
            }
            else
                DragonTeeth[_toothType] = _nQuantity;
        }

        int valueToday;
        if (LoadingManager.CurrentGameState == GameState.LevelEditor)
        {
            valueToday = 1000;
        }
        else
        {
            valueToday = ScrapStockMarket.instance.GetToothValueToday(_toothType);
        }

        BillOfSale.instance.AddToScore(valueToday, true, false); //test score
        // add to inventory
        Inventory.instance.AddToInventory(ToothTypeToSpriteName(_toothType), valueToday, InventoryItemType.Tooth);
    }

    /// <summary>
    /// Spends only if at least nQuantity teeth of this type are held. With 3 held, spending 2
    /// leaves 1 and returns true, while spending 4 returns false and changes nothing. A null
    /// dictionary or a missing type also returns false.
    /// </summary>
    public bool SpendTooth(DragonToothType _toothType, int nQuantity = 1)
    {
        if (DragonTeeth != null)
        {
            int quantity;
            if (DragonTeeth.TryGetValue(_toothType, out quantity))
            {
                if (quantity >= nQuantity)
                {
                    DragonTeeth[_toothType] -= nQuantity;
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
        else
            return false;
    }

    public bool CheckActivePowerUp(PowerUpType _myType)
    {
        // The null guard applies only in the level editor. Elsewhere the call expects Start to
        // have created InstancedPowerUps.
        if (LoadingManager.CurrentGameState == GameState.LevelEditor)
        {
			if(InstancedPowerUps == null)
				return false;
        }
        if (InstancedPowerUps.ContainsKey(_myType))
        {
            return InstancedPowerUps[_myType].MyActive;
        }
        return false;
    }

    /// <summary>
    /// Uses the first matching catalogue entry. A type missing from the catalogue reports as
    /// locked.
    /// </summary>
    public bool GetPowerUpLocked (PowerUpType _puType)
    {
        foreach(PowerUpItem item in PowerUpList) { if(item.PowerUpType == _puType) { return item.ItemLevel == PowerUpItem.UpgradeTier.LOCKED; } }
        return true;
    }

    /// <summary>
    /// Uses the first matching catalogue entry. A type missing from the catalogue returns true, as
    /// the final line shows.
    /// </summary>
    public bool GetPowerUpUpgraded(PowerUpType _puType)
    {
        foreach (PowerUpItem item in PowerUpList) { if (item.PowerUpType == _puType) { return item.ItemLevel == PowerUpItem.UpgradeTier.UPGRADED; } }
        return true;
    }

    /// <summary>
    /// LOCKED and DEFAULT_ON entries move to BASE and are registered so that SetPowerUp will accept
    /// them. BASE and UPGRADED entries stay as they are, and a type not in the catalogue is left
    /// unregistered.
    /// </summary>
    public void UnlockPowerup (PowerUpType _puType)
    {
        foreach(PowerUpItem item in PowerUpList)
        {
            if (item.PowerUpType == _puType && item.ItemLevel != PowerUpItem.UpgradeTier.BASE && item.ItemLevel != PowerUpItem.UpgradeTier.UPGRADED)
            {
                item.ItemLevel = PowerUpItem.UpgradeTier.BASE;
                InstancedPowerUps[_puType] = item;
                PowerUpDict[_puType] = item;
            }
        }
    }

    /// <summary>
    /// Only BASE items advance. LOCKED items need UnlockPowerup first, and UPGRADED items stay as
    /// they are.
    /// </summary>
    public void UpgradePowerup(PowerUpType _puType)
    {
        foreach (PowerUpItem item in PowerUpList)
        {
            if (item.PowerUpType == _puType && item.ItemLevel == PowerUpItem.UpgradeTier.BASE)
            {
                item.ItemLevel = PowerUpItem.UpgradeTier.UPGRADED;
                InstancedPowerUps[_puType] = item;
                PowerUpDict[_puType] = item;
            }
        }
    }

    /// <summary>
    /// Appends without checking for duplicates.
    /// </summary>
    public void NewInGameUnlock (PowerUpType _puType)
    {
        InGameUnlocks.Add(_puType);
    }

    /// <summary>
    /// Selects by remaining time greater than zero rather than by MyActive. For registered types
    /// Update keeps the two in step, because an expiring timer is set to 0 with the flag cleared.
    /// </summary>
    public PowerUpType[] GetActivePowerups()
    {
        List<PowerUpType> list = new List<PowerUpType>();
        foreach(PowerUpType type in InstancedPowerUps.Keys)
        {
            if(GetPowerupTime(type) > 0f)
            {
                list.Add(type);
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// The RED side is matched by the combined LIGHT_DARK sword or the combined bread type. Any
    /// other side returns false.
    /// </summary>
    public bool CheckActiveSwordOrBread(jEnemy.SideOfTheForce side)
    {
        if (side == jEnemy.SideOfTheForce.LIGHT)
            return CheckActivePowerUp(PowerUpType.SWORD_LIGHT) || CheckActivePowerUp(PowerUpType.BREAD_LIGHT);
        if (side == jEnemy.SideOfTheForce.DARK)
            return CheckActivePowerUp(PowerUpType.SWORD_DARK) || CheckActivePowerUp(PowerUpType.BREAD_DARK);
        if (side == jEnemy.SideOfTheForce.RED)
            return CheckActivePowerUp(PowerUpType.LIGHT_DARK) || CheckActivePowerUp(PowerUpType.BREAD_LIGHT_DARK);
        return false;
    }

    public bool CheckAnySword()
    {
        return CheckActivePowerUp(PowerUpType.SWORD_LIGHT) || CheckActivePowerUp(PowerUpType.SWORD_DARK) || CheckActivePowerUp(PowerUpType.LIGHT_DARK);
    }

    public bool CheckAnyBread()
    {
        return CheckActivePowerUp(PowerUpType.BREAD_LIGHT) || CheckActivePowerUp(PowerUpType.BREAD_DARK) || CheckActivePowerUp(PowerUpType.BREAD_LIGHT_DARK);
    }

    /// <summary>
    /// Syd uses bread. Every other character uses swords.
    /// </summary>
    public bool CheckAnySwordOrBread()
    {
        if (jCharInterface.instance.WhoAmI == Character.Syd)
            return CheckAnyBread();
        else
            return CheckAnySword();
    }

    /// <summary>
    /// Longest remaining time among the active sword types, or 0 when none is active. PickupSword
    /// carries this time into the replacement type.
    /// </summary>
    public float GetSwordTimeRemaining()
    {
        float ret = 0f;
        if (CheckActivePowerUp(PowerUpType.LIGHT_DARK))
        {
            float time = GetPowerupTime(PowerUpType.LIGHT_DARK);
            if (time > ret)
                ret = time;
        }
        if (CheckActivePowerUp(PowerUpType.SWORD_LIGHT))
        {
            float time = GetPowerupTime(PowerUpType.SWORD_LIGHT);
            if (time > ret)
                ret = time;
        }
        if (CheckActivePowerUp(PowerUpType.SWORD_DARK))
        {
            float time = GetPowerupTime(PowerUpType.SWORD_DARK);
            if (time > ret)
                ret = time;
        }
        return ret;
    }

    /// <summary>
    /// Longest remaining time among the active bread types, or 0. PickupBread carries it over in
    /// the same way.
    /// </summary>
    public float GetBreadTimeRemaining()
    {
        float ret = 0f;
        if (CheckActivePowerUp(PowerUpType.BREAD_LIGHT_DARK))
        {
            float time = GetPowerupTime(PowerUpType.BREAD_LIGHT_DARK);
            if (time > ret)
                ret = time;
        }
        if (CheckActivePowerUp(PowerUpType.BREAD_LIGHT))
        {
            float time = GetPowerupTime(PowerUpType.BREAD_LIGHT);
            if (time > ret)
                ret = time;
        }
        if (CheckActivePowerUp(PowerUpType.BREAD_DARK))
        {
            float time = GetPowerupTime(PowerUpType.BREAD_DARK);
            if (time > ret)
                ret = time;
        }
        return ret;
    }

    /// <summary>
    /// Longest remaining time across all boot types, carried into the merged boot type by
    /// PickupBoots.
    /// </summary>
    public float GetBootsTimeRemaining ()
    {
        float ret = 0f;
        foreach(PowerUpType type in bootPowerups)
        {
            if(CheckActivePowerUp(type))
            {
                float time = GetPowerupTime(type);
                if(time > ret)
                    ret = time;
            }
        }
        return ret;
    }

    /// <summary>
    /// True when any active boot type includes the double-jump ability. PickupBoots uses this and
    /// the two checks below to build the merged type.
    /// </summary>
    public bool CheckBootDouble ()
    {
        return CheckActivePowerUp(PowerUpType.DOUBLE_JUMP) || CheckActivePowerUp(PowerUpType.DOUBLE_BOUNCY) || CheckActivePowerUp(PowerUpType.DOUBLE_SPIKE) || CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY_DOUBLE);
    }

    public bool CheckBootBouncy ()
    {
        return CheckActivePowerUp(PowerUpType.BOUNCY_BOOTS) || CheckActivePowerUp(PowerUpType.DOUBLE_BOUNCY) || CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY) || CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY_DOUBLE);
    }

    public bool CheckBootSpike ()
    {
        return CheckActivePowerUp(PowerUpType.SPIKE_BOOTS) || CheckActivePowerUp(PowerUpType.DOUBLE_SPIKE) || CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY) || CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY_DOUBLE);
    }

    public bool CheckAnyBoots()
    {
        return CheckActivePowerUp(PowerUpType.DOUBLE_JUMP) || CheckActivePowerUp(PowerUpType.BOUNCY_BOOTS) || CheckActivePowerUp(PowerUpType.SPIKE_BOOTS) || CheckActivePowerUp(PowerUpType.DOUBLE_BOUNCY) || CheckActivePowerUp(PowerUpType.DOUBLE_SPIKE)
            || CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY) || CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY_DOUBLE);
    }

    /// <summary>
    /// True when any active boot type is held at the UPGRADED tier.
    /// </summary>
    public bool CheckRainbowBoots()
    {
        foreach (PowerUpType type in boots)
        {
            if (InstancedPowerUps.ContainsKey(type))
            {
                PowerUpItem item = InstancedPowerUps[type];
                if (item.MyActive && item.ItemLevel == PowerUpItem.UpgradeTier.UPGRADED)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Takes away every instance held, not just one, and the type's UI slot.
    /// </summary>
    private void DisablePowerUp(PowerUpType type)
    {
        // The loop runs at least once and stops when the count reaches zero. A type that was never
        // registered returns 0 after one pass, and its UI slot is still removed.
        do
        {
            SetPowerUp(type, false);
        } while (CheckPowerUps(type) > 0);
        jUIPowerUpManager.m_instance.RemoveSlot(type);
    }

    /// <summary>
    /// Clears every boot type so that a merged type can replace its components.
    /// </summary>
    public void DisableAllBoots()
    {
        foreach(PowerUpType type in bootPowerups)
        {
            DisablePowerUp(type);
        }
    }

    /// <summary>
    /// Longest remaining time across juice types, carried into the merged type by PickupJuice.
    /// </summary>
    public float GetJuiceTimeRemaining()
    {
        float ret = 0f;
        foreach (PowerUpType type in juicePowerups)
        {
            if (CheckActivePowerUp(type))
            {
                float time = GetPowerupTime(type);
                if (time > ret)
                    ret = time;
            }
        }
        return ret;
    }

    /// <summary>
    /// True when any active juice type includes pixelation. The next two checks do the same for
    /// black-and-white and speed.
    /// </summary>
    public bool CheckJuicePixel ()
    {
        return CheckActivePowerUp(PowerUpType.PIXELATE) || CheckActivePowerUp(PowerUpType.PIXEL_BW) || CheckActivePowerUp(PowerUpType.SPEED_PIXEL) || CheckActivePowerUp(PowerUpType.SPEED_PIXEL_BW);
    }

    public bool CheckJuiceBW ()
    {
        return CheckActivePowerUp(PowerUpType.BLACK_WHITE) || CheckActivePowerUp(PowerUpType.PIXEL_BW) || CheckActivePowerUp(PowerUpType.SPEED_BW) || CheckActivePowerUp(PowerUpType.SPEED_PIXEL_BW);
    }

    public bool CheckJuiceSpeed ()
    {
        return CheckActivePowerUp(PowerUpType.SPEED_BOOTS) || CheckActivePowerUp(PowerUpType.SPEED_BW) || CheckActivePowerUp(PowerUpType.SPEED_PIXEL) || CheckActivePowerUp(PowerUpType.SPEED_PIXEL_BW);
    }

    public void DisableAllJuice ()
    {
        foreach (PowerUpType type in juicePowerups)
        {
            DisablePowerUp(type);
        }
    }

    /// <summary>
    /// Removes the single swords and the combined sword together, before PickupSword activates a
    /// new type.
    /// </summary>
    public void DisableAllSwords ()
    {
        DisablePowerUp(PowerUpType.SWORD_LIGHT);
        DisablePowerUp(PowerUpType.SWORD_DARK);
        DisablePowerUp(PowerUpType.LIGHT_DARK);
    }

    public void DisableAllBreads()
    {
        DisablePowerUp(PowerUpType.BREAD_LIGHT);
        DisablePowerUp(PowerUpType.BREAD_DARK);
        DisablePowerUp(PowerUpType.BREAD_LIGHT_DARK);
    }

    /// <summary>
    /// Plays the configured pickup sound for this type, or the default one. It then applies the
    /// character effect for the type: sword types colour the trail by side and enable the sword
    /// collider, pixel types set a combo boost, black-and-white types turn combos off, bread types
    /// only flag the trail, and boot types equip on movement. Any other type only plays the sound.
    /// </summary>
    private void CustomActionsNewPickup(PowerUpType _myType)
    {
        SoundSettings.SFX sfxObj = null;
        if(powerupSFXDict.TryGetValue(_myType, out sfxObj))
        {
            jMusic.m_instance.PlayPowerupSFX(false, sfxObj);
        }
        else
        {
            jMusic.m_instance.PlayPowerupSFX(false);
        }

        switch(_myType)
        {
            case PowerUpType.SWORD_LIGHT:
                jCharInterface.instance.TrailControl.SetSwordTrailColor(jEnemy.SideOfTheForce.LIGHT);
                jCharInterface.instance.TrailControl.myPowerUp = true;
                jCharInterface.instance.swordCollider.SwordOn();
                break;
            case PowerUpType.PIXELATE:
                jCharInterface.instance.SetComboBoost(20);
                break;
            case PowerUpType.SWORD_DARK:
                jCharInterface.instance.TrailControl.SetSwordTrailColor(jEnemy.SideOfTheForce.DARK);
                jCharInterface.instance.TrailControl.myPowerUp = true;
                jCharInterface.instance.swordCollider.SwordOn();
                break;
            case PowerUpType.BLACK_WHITE:
                jCharInterface.instance.SetComboEnable(false);
                break;
            case PowerUpType.LIGHT_DARK:
                jCharInterface.instance.TrailControl.SetSwordTrailColor(jEnemy.SideOfTheForce.RED);
                jCharInterface.instance.TrailControl.myPowerUp = true;
                jCharInterface.instance.swordCollider.SwordOn();
                break;
            case PowerUpType.PIXEL_BW:
                jCharInterface.instance.SetComboBoost(30);
                break;
            case PowerUpType.SPEED_BW:
                jCharInterface.instance.SetComboEnable(false);
                break;
            case PowerUpType.SPEED_PIXEL:
                jCharInterface.instance.SetComboBoost(30);
                break;
            case PowerUpType.SPEED_PIXEL_BW:
                jCharInterface.instance.SetComboBoost(40);
                break;
            case PowerUpType.BREAD_LIGHT:
            case PowerUpType.BREAD_DARK:
            case PowerUpType.BREAD_LIGHT_DARK:
                jCharInterface.instance.TrailControl.myPowerUp = true;
                break;
            case PowerUpType.DOUBLE_BOUNCY:
            case PowerUpType.DOUBLE_SPIKE:
            case PowerUpType.SPIKE_BOUNCY:
            case PowerUpType.SPIKE_BOUNCY_DOUBLE:
            case PowerUpType.SPIKE_BOOTS:
            case PowerUpType.BOUNCY_BOOTS:
            case PowerUpType.DOUBLE_JUMP:
                jCharInterface.instance.movement.EquipBoots(_myType);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Undoes a character effect when a timer expires. The pixel and black-and-white effects are
    /// restored only when no other active type still includes that ingredient. For example, if
    /// PIXELATE ends while SPEED_PIXEL_BW runs, the boost stays. Types without a case, such as the
    /// boots, do nothing here.
    /// </summary>
    void OnPowerupEnd(PowerUpType type)
    {
        switch(type)
        {
            case PowerUpType.PIXEL_BW:
            case PowerUpType.SPEED_PIXEL:
            case PowerUpType.SPEED_PIXEL_BW:
            case PowerUpType.PIXELATE:
                if (!CheckCombinedActivePowerUp(PowerUpType.PIXELATE))
                {
                    jCharInterface.instance.SetComboBoost(0);
                }
                break;
            case PowerUpType.SPEED_BW:
            case PowerUpType.BLACK_WHITE:
                if (!CheckCombinedActivePowerUp(PowerUpType.BLACK_WHITE))
                {
                    jCharInterface.instance.SetComboEnable(true);
                }
                break;
            case PowerUpType.LIGHT_DARK:
            case PowerUpType.SWORD_LIGHT:
            case PowerUpType.SWORD_DARK:
                jCharInterface.instance.swordCollider.SwordOff();
                jCharInterface.instance.TrailControl.myPowerUp = false;
                break;
            case PowerUpType.BREAD_LIGHT:
            case PowerUpType.BREAD_DARK:
            case PowerUpType.BREAD_LIGHT_DARK:
                jCharInterface.instance.TrailControl.myPowerUp = false;
                break;
            case PowerUpType.SHIELD:
                jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.SFXShieldOff);
                break;
        }
    }

    /// <summary>
    /// True when the type itself is active or when an active combined type contains it. For
    /// example, asking for PIXELATE while SPEED_PIXEL_BW is active returns true. Combined types,
    /// and any type not listed below, fall through to the exact check.
    /// </summary>
    public bool CheckCombinedActivePowerUp(PowerUpType _myType)
    {
        if (_myType == PowerUpType.SWORD_LIGHT)
        {
            if (CheckActivePowerUp(PowerUpType.LIGHT_DARK))
                return true;
        }
        if (_myType == PowerUpType.SWORD_DARK)
        {
            if (CheckActivePowerUp(PowerUpType.LIGHT_DARK))
                return true;
        }
        if (_myType == PowerUpType.BREAD_LIGHT)
        {
            if (CheckActivePowerUp(PowerUpType.BREAD_LIGHT_DARK))
                return true;
        }
        if (_myType == PowerUpType.BREAD_DARK)
        {
            if (CheckActivePowerUp(PowerUpType.BREAD_LIGHT_DARK))
                return true;
        }
        if (_myType == PowerUpType.DOUBLE_JUMP)
        {
            if (CheckActivePowerUp(PowerUpType.DOUBLE_BOUNCY))
                return true;
            if (CheckActivePowerUp(PowerUpType.DOUBLE_SPIKE))
                return true;
            if (CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY_DOUBLE))
                return true;
        }
        if (_myType == PowerUpType.SPIKE_BOOTS)
        {
            if (CheckActivePowerUp(PowerUpType.DOUBLE_SPIKE))
                return true;
            if (CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY))
                return true;
            if (CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY_DOUBLE))
                return true;
        }
        if (_myType == PowerUpType.BOUNCY_BOOTS)
        {
            if (CheckActivePowerUp(PowerUpType.DOUBLE_BOUNCY))
                return true;
            if (CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY))
                return true;
            if (CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY_DOUBLE))
                return true;
        }

        if (_myType == PowerUpType.SPEED_BOOTS)
        {
            if (CheckActivePowerUp(PowerUpType.SPEED_BW))
                return true;
            if (CheckActivePowerUp(PowerUpType.SPEED_PIXEL))
                return true;
            if (CheckActivePowerUp(PowerUpType.SPEED_PIXEL_BW))
                return true;
        }
        if (_myType == PowerUpType.BLACK_WHITE)
        {
            if (CheckActivePowerUp(PowerUpType.SPEED_BW))
                return true;
            if (CheckActivePowerUp(PowerUpType.PIXEL_BW))
                return true;
            if (CheckActivePowerUp(PowerUpType.SPEED_PIXEL_BW))
                return true;
        }
        if (_myType == PowerUpType.PIXELATE)
        {
            if (CheckActivePowerUp(PowerUpType.SPEED_PIXEL))
                return true;
            if (CheckActivePowerUp(PowerUpType.PIXEL_BW))
                return true;
            if (CheckActivePowerUp(PowerUpType.SPEED_PIXEL_BW))
                return true;
        }

        return CheckActivePowerUp(_myType);
    }

    /// <summary>
    /// Only when all three types are registered, the new type's timer becomes the existing type's
    /// remaining time plus the hit type's PowerupTime, for example 5 plus 10 giving 15. The active
    /// flag and the upgrade bonus are not touched.
    /// </summary>
    public void SetNewPowerupTime(PowerUpType newpoweruptype, PowerUpType existingpoweruptype, PowerUpType hitpoweruptype)
    {
        if (InstancedPowerUps.ContainsKey(newpoweruptype))
        {
            PowerUpItem newitem = InstancedPowerUps[newpoweruptype];
            if (InstancedPowerUps.ContainsKey(hitpoweruptype))
            {
                PowerUpItem hitpowerupitem = InstancedPowerUps[hitpoweruptype];
                if (InstancedPowerUps.ContainsKey(existingpoweruptype))
                {
                    PowerUpItem existingpowerupitem = InstancedPowerUps[existingpoweruptype];
                    newitem.ActiveTill = existingpowerupitem.ActiveTill + hitpowerupitem.PowerupTime;
                }
            }
        }
    }

    /// <summary>
    /// Remaining seconds for a registered type, or 0 for an unregistered one.
    /// </summary>
    public float GetPowerupTime(PowerUpType _myType)
    {
        if (InstancedPowerUps.ContainsKey(_myType))
        {
            return InstancedPowerUps[_myType].ActiveTill;
        }
        return 0f;
    }

    public bool GetPowerupCountdown(PowerUpType powerupType)
    {
        if (InstancedPowerUps.ContainsKey(powerupType))
        {
            return InstancedPowerUps[powerupType].MyCountdown;
        }
        return false;
    }

    /// <summary>
    /// Number of stacked instances, or 0 when the type is not registered.
    /// </summary>
    public int CheckPowerUps(PowerUpType _myType)
    {
        if (InstancedPowerUps.ContainsKey(_myType))
        {
            return InstancedPowerUps[_myType].NumItems;
        }
        return 0;
    }

    /// <summary>
    /// Score is added before routing, so it is counted even when a LEAF pickup is then ignored.
    /// Boot, juice, sword and bread types go to their family handlers, which do their own
    /// unlocking. Any other type is unlocked outside the editor, activated, and may unlock an
    /// achievement when the services interface exists.
    /// </summary>
    public void PickupPowerup(PowerUpType type)
    {
        int valueToday = 1000;
        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
        {
            valueToday = ScrapStockMarket.instance.GetPowerupValueToday(type);
        }
        BillOfSale.instance.AddToScore(valueToday, false, false); //test score

        if(inventoryPowerups.Contains(type))
            Inventory.instance.AddToInventory(PowerupTypeToSpriteName(type), valueToday, InventoryItemType.Special);

        switch (type)
        {
            case PowerUpType.DOUBLE_BOUNCY:
            case PowerUpType.DOUBLE_SPIKE:
            case PowerUpType.SPIKE_BOUNCY:
            case PowerUpType.SPIKE_BOUNCY_DOUBLE:
            case PowerUpType.SPIKE_BOOTS:
            case PowerUpType.BOUNCY_BOOTS:
            case PowerUpType.DOUBLE_JUMP:
                PickupBoots(type);
                break;

            case PowerUpType.PIXEL_BW:
            case PowerUpType.SPEED_BW:
            case PowerUpType.SPEED_PIXEL:
            case PowerUpType.SPEED_PIXEL_BW:
            case PowerUpType.SPEED_BOOTS:
            case PowerUpType.PIXELATE:
            case PowerUpType.BLACK_WHITE:
                PickupJuice(type);
                break;

            case PowerUpType.LIGHT_DARK:
            case PowerUpType.SWORD_LIGHT:
            case PowerUpType.SWORD_DARK:
                PickupSword(type);
                break;

            case PowerUpType.BREAD_LIGHT:
            case PowerUpType.BREAD_DARK:
            case PowerUpType.BREAD_LIGHT_DARK:
                PickupBread(type);
                break;

            default:
                if (LoadingManager.CurrentGameState != GameState.LevelEditor)
                    UnlockPowerup(type);
                // A second leaf while one is active does not stack or extend the timer, and it
                // skips the achievement call.
                if(type == PowerUpType.LEAF)
                {
                    if(CheckActivePowerUp(PowerUpType.LEAF))
                    {
                        break;
                    }
                }
                SetPowerUp(type, true);

                if(ServicesInterface.Instance != null)
                {
                    if(type == PowerUpType.LEAF)
                    {
                        ServicesInterface.Instance.UnlockAchievement(Achievement.LEAF);
                    }
                    else if(type == PowerUpType.CITY_KEY)
                    {
                        ServicesInterface.Instance.UnlockAchievement(Achievement.KEY);
                    }
                    else if(type == PowerUpType.GAUNTLET)
                    {
                        ServicesInterface.Instance.UnlockAchievement(Achievement.DRILLTOP);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Each flag starts from the type picked up and is then ORed with the abilities already active.
    /// Holding BOUNCY_BOOTS and picking SPIKE_BOOTS gives bouncy and spike, so the result is
    /// SPIKE_BOUNCY. A single ability keeps the picked type.
    /// </summary>
    public void PickupBoots(PowerUpType type)
    {
        bool pickupDouble = (type == PowerUpType.DOUBLE_JUMP || type == PowerUpType.DOUBLE_BOUNCY || type == PowerUpType.DOUBLE_SPIKE ||
            type == PowerUpType.SPIKE_BOUNCY_DOUBLE);
        bool pickupBouncy = (type == PowerUpType.BOUNCY_BOOTS || type == PowerUpType.DOUBLE_BOUNCY || type == PowerUpType.SPIKE_BOUNCY ||
            type == PowerUpType.SPIKE_BOUNCY_DOUBLE);
        bool pickupSpike = (type == PowerUpType.SPIKE_BOOTS || type == PowerUpType.DOUBLE_SPIKE || type == PowerUpType.SPIKE_BOUNCY ||
            type == PowerUpType.SPIKE_BOUNCY_DOUBLE);

        // check boot states
        if (!pickupDouble)
            pickupDouble = CheckBootDouble();
        if (!pickupBouncy)
            pickupBouncy = CheckBootBouncy();
        if (!pickupSpike)
            pickupSpike = CheckBootSpike();

        // get boot time
        float prevTime = GetBootsTimeRemaining();

        // check previous type
        PowerUpType newType = type;
        if (pickupDouble && pickupBouncy && pickupSpike)
            newType = PowerUpType.SPIKE_BOUNCY_DOUBLE;
        else if (pickupDouble && pickupBouncy)
            newType = PowerUpType.DOUBLE_BOUNCY;
        else if (pickupDouble && pickupSpike)
            newType = PowerUpType.DOUBLE_SPIKE;
        else if (pickupBouncy && pickupSpike)
            newType = PowerUpType.SPIKE_BOUNCY;

        // When the merged type is not active yet, the component boots are cleared and it starts
        // fresh: 6 seconds left with a PowerupTime of 10 gives 16. When it is already active
        // nothing is cleared, and SetPowerUp sets the timer to PowerupTime plus the remaining
        // time.
        if (!CheckActivePowerUp(newType))
            DisableAllBoots();

        // unlock boot type
        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
            UnlockPowerup(newType);

        SetPowerUp(newType, true, prevTime);
    }

    /// <summary>
    /// Same merge as PickupBoots over the pixel, black-and-white and speed abilities. Picking
    /// PIXELATE while BLACK_WHITE is active gives PIXEL_BW, with the earlier juice time carried
    /// over.
    /// </summary>
    public void PickupJuice(PowerUpType type)
    {
        bool pickupPixel = (type == PowerUpType.PIXELATE || type == PowerUpType.PIXEL_BW || type == PowerUpType.SPEED_PIXEL || type == PowerUpType.SPEED_PIXEL_BW);
        bool pickupBW = (type == PowerUpType.BLACK_WHITE || type == PowerUpType.PIXEL_BW || type == PowerUpType.SPEED_BW || type == PowerUpType.SPEED_PIXEL_BW);
        bool pickupSpeed = (type == PowerUpType.SPEED_BOOTS || type == PowerUpType.SPEED_BW || type == PowerUpType.SPEED_PIXEL || type == PowerUpType.SPEED_PIXEL_BW);

        if (!pickupPixel)
            pickupPixel = CheckJuicePixel();
        if (!pickupBW)
            pickupBW = CheckJuiceBW();
        if (!pickupSpeed)
            pickupSpeed = CheckJuiceSpeed();

        float prevTime = GetJuiceTimeRemaining();

        PowerUpType newType = type;
        if (pickupPixel && pickupBW && pickupSpeed)
            newType = PowerUpType.SPEED_PIXEL_BW;
        else if (pickupPixel && pickupBW)
            newType = PowerUpType.PIXEL_BW;
        else if (pickupPixel && pickupSpeed)
            newType = PowerUpType.SPEED_PIXEL;
        else if (pickupBW && pickupSpeed)
            newType = PowerUpType.SPEED_BW;

        if (!CheckActivePowerUp(newType))
            DisableAllJuice();
        
        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
            UnlockPowerup(newType);

        SetPowerUp(newType, true, prevTime);
    }

    public void PickupSword(PowerUpType powerupType)
    {
        // overwrite single light/dark swords
        PowerUpType newType = powerupType;
        // Read before any sword is disabled, since disabling resets the timers.
        float prevTime = GetSwordTimeRemaining();

        // An active LIGHT_DARK absorbs any sword pickup, and a light sword combined with a dark
        // one becomes LIGHT_DARK. Otherwise the picked type is kept.
        if (CheckActivePowerUp(PowerUpType.LIGHT_DARK) ||
            (powerupType == PowerUpType.SWORD_DARK && CheckActivePowerUp(PowerUpType.SWORD_LIGHT)) ||
            (powerupType == PowerUpType.SWORD_LIGHT && CheckActivePowerUp(PowerUpType.SWORD_DARK)))
        {
            newType = PowerUpType.LIGHT_DARK;
        }

        if (!CheckActivePowerUp(newType))
            DisableAllSwords();

        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
            UnlockPowerup(newType);

        SetPowerUp(newType, true, prevTime);
    }

    /// <summary>
    /// A light bread picked up while a dark bread is active, or the reverse, becomes
    /// BREAD_LIGHT_DARK. Otherwise the picked type is kept. The earlier bread time is carried into
    /// the result.
    /// </summary>
    public void PickupBread(PowerUpType powerupType)
    {
        // overwrite single light/dark breads
        PowerUpType newType = powerupType;
        float prevTime = GetBreadTimeRemaining();

        if ((powerupType == PowerUpType.BREAD_DARK && CheckActivePowerUp(PowerUpType.BREAD_LIGHT)) ||
            (powerupType == PowerUpType.BREAD_LIGHT && CheckActivePowerUp(PowerUpType.BREAD_DARK)))
        {
            newType = PowerUpType.BREAD_LIGHT_DARK;
        }

        if (!CheckActivePowerUp(newType))
            DisableAllBreads();

        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
            UnlockPowerup(newType);

        SetPowerUp(newType, true, prevTime);
    }

    /// <summary>
    /// Sprite names for the inventory-listed special items. Any other type returns an empty string.
    /// </summary>
    public static string PowerupTypeToSpriteName(PowerUpType type)
    {
        if (type == PowerUpType.CITY_KEY)
            return "PU_CityKey";
        if (type == PowerUpType.GAUNTLET)
            return "PU_DrillTop";
        if (type == PowerUpType.FABERGE1)
            return "PU_FabEggPiece1";
        if (type == PowerUpType.FABERGE2)
            return "PU_FabEggPiece2";
        if (type == PowerUpType.FABERGE3)
            return "PU_FabEggPiece3";
        if (type == PowerUpType.FABERGE_COMPLETE)
            return "PU_Faberge-Egg";

        return string.Empty;
    }

    /// <summary>
    /// Each enum value has a sprite name. The empty-string fallback is reached only for integer
    /// values cast to the enum that fall outside its members.
    /// </summary>
    public static string ToothTypeToSpriteName(DragonToothType type)
    {
        switch (type)
        {
            case DragonToothType.WORLD_1_1:
                return "Shelf_1-1ThermoTooth";
            case DragonToothType.WORLD_1_2:
                return "Shelf_1-2ThermoTooth";
            case DragonToothType.WORLD_1_3:
                return "Shelf_1-3ThermoTooth";
            case DragonToothType.WORLD_1_4:
                return "Shelf_1-4ThermoTooth";

            case DragonToothType.WORLD_2_1:
                return "Shelf_2-1MesoWhiteEye";
            case DragonToothType.WORLD_2_2:
                return "Shelf_2-2MesoGreenEye";
            case DragonToothType.WORLD_2_3:
                return "Shelf_2-3MesoRedEye";
            case DragonToothType.WORLD_2_4:
                return "Shelf_2-4MesoBlackEye";

            case DragonToothType.WORLD_3_1:
                return "Shelf_3-1ChemoEye";

            case DragonToothType.WORLD_4_1:
                return "Shelf_4-1CalvinNose";
            case DragonToothType.WORLD_4_2:
                return "Shelf_4-2DelPoof";
            case DragonToothType.WORLD_4_3:
                return "Shelf_4-3CandyEye";
            case DragonToothType.WORLD_4_4:
                return "Shelf_4-4CatterNose";

            case DragonToothType.WORLD_5_1:
                return "Shelf_5-1IjeomasTooth";

            case DragonToothType.WORLD_6_1:
                return "Yaga Sweater";

            case DragonToothType.FABERGE:
                return "Shelf_2-5FabEye";
            case DragonToothType.MOON:
                return "Shelf_1-5Moondragonpiece";
        }

        return string.Empty;
    }
}
