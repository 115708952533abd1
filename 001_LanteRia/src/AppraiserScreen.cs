/*
 * Drives the appraiser's display screen. Each Display method first calls ClearScreen to hide every
 * panel, then fills the title, price line, market graph and cost slots for one item kind, the
 * market summary or the water tank. Prices come from the ScrapStockMarket singleton as integers in
 * hundredths and are shown divided by 100, while held eggs, teeth and scraps come from the
 * SavedGameManager singleton. CalculateTopItems must run before DisplayDaveScreen, because it
 * builds the top and bottom market lists that the Dave panel only reads. The coroutines animate
 * spending: CountdownWater tweens the shown water amount, and the Spend methods tick cost counters
 * down for three seconds before storing the reduced egg or tooth counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using UnityEngine;

public class AppraiserScreen : MonoBehaviour
{
    /// <summary>
    /// Format for prices below 1000 once divided by 100, e.g. 42.5 becomes "42.50";
    /// CurrentValueString also uses it for change percentages.
    /// </summary>
    private const string STRING_FORMAT_UNDER1K = "#0.00";
    /// <summary>
    /// Format for amounts of 1000 or more, with thousands separators and no decimals, e.g. 1234.56
    /// becomes "1,235".
    /// </summary>
    private const string STRING_FORMAT_OVER1K = "#,##0";

    /// <summary>
    /// Per-kind icon scales for market-list rows; DisplayDaveScreen sets a row sprite's scale to
    /// Vector3.one times the value stored in its slot.
    /// </summary>
    private const float POWERUPS_ICON_SCALE = 0.07f;
    private const float SCRAPS_ICON_SCALE = 5.00f;
    private const float TEETH_ICON_SCALE = 0.40f;
    private const float EGGS_ICON_SCALE = 0.07f;

	[Header("Global")]
	[SerializeField]
	private ScrapTable scrapTable;

    [SerializeField]
    private SuperTextMesh titleText;

    [Header("Default Panel")]
    [SerializeField]
    private SuperTextMesh defaultCurrentValueText;

    [SerializeField]
    private SuperTextMesh collectedText;

    [Header("Dave Panel")]
    [SerializeField]
    private GameObject davePanel;

    [SerializeField]
    private Transform topItemsTransform;
    
    [SerializeField]
    private Transform bottomItemsTransform;

    [Header("Powerups Panel")]
    [SerializeField]
    private GameObject powerupsPanel;

    [SerializeField]
    private SuperTextMesh toUnlockText;

    [SerializeField]
    private SuperTextMesh toUnlockCostText;

    /// <summary>
    /// Inspector-set egg cost icons; Awake fills eggCostTexts from each icon's text, so both arrays
    /// stay index-aligned and cost i uses entry i of each.
    /// </summary>
    [SerializeField]
    private tk2dSprite[] eggCostSprites;
    private SuperTextMesh[] eggCostTexts;

    /// <summary>
    /// Tooth counterpart of the egg cost icons, paired with toothCostTexts by index in the same
    /// way.
    /// </summary>
    [SerializeField]
    private tk2dSprite[] toothCostSprites;
    private SuperTextMesh[] toothCostTexts;

    [SerializeField]
    private SuperTextMesh waterCostText;

    [SerializeField]
    private SuperTextMesh powerupCurrentValueText;

    [SerializeField]
    private LineRenderer upgradeButtonOutline;

    [SerializeField]
    private SuperTextMesh upgradeButtonText;

    [Header("Water Tank")]
    [SerializeField]
    private GameObject waterTankPanel;

    [SerializeField]
    private GameObject waterTankCompletePanel;

    [SerializeField]
    private SuperTextMesh waterTankPercentText;

    /// <summary>
    /// Water-tank copies of the cost slots, paired by index with tankEggCostTexts and
    /// tankToothCostTexts like the powerup ones.
    /// </summary>
    [SerializeField]
    private tk2dSprite[] tankEggCostSprites;
    private SuperTextMesh[] tankEggCostTexts;

    [SerializeField]
    private tk2dSprite[] tankToothCostSprites;
    private SuperTextMesh[] tankToothCostTexts;

    [SerializeField]
    private SuperTextMesh tankWaterCostText;

    [SerializeField]
    private LineRenderer tankUpgradeButtonOutline;

    [SerializeField]
    private SuperTextMesh tankUpgradeButtonText;

    [Header("Refs")]
    [SerializeField]
    private AppraiserRoom appraiserRoom;

    [SerializeField]
    private AppraiserMarketGraph marketGraph;

    [SerializeField]
    private AppraiserShelves shelves;

    [SerializeField]
    private AppraiserWaterTank waterTank;

    /// <summary>
    /// Read from titleText in Awake; every alpha change on cost texts and buttons starts from a
    /// copy of this, so a text dimmed once returns to full colour on the next display.
    /// </summary>
    private Color defaultScreenTextColor;

    /// <summary>
    /// Both the number of rows in each market list and the number of child rows Awake looks up
    /// under each parent.
    /// </summary>
    private const int TOP_COUNT = 5;
    private tk2dSprite[] topItemsSprites;
    private SuperTextMesh[] topItemsTexts;
    private tk2dSprite[] bottomItemsSprites;
    private SuperTextMesh[] bottomItemsTexts;

    /// <summary>
    /// Snapshot of one market-list row taken by CalculateTopItems: sprite, change as a fraction,
    /// price in hundredths, icon scale and name, so DisplayDaveScreen can draw it without asking
    /// the shelves or market again.
    /// </summary>
    public class TopMarketItemSlot
    {
        public tk2dSpriteCollectionData spriteCollection;
        public int spriteID;
        public float changePercent;
        public int currentValue;
        public float iconScale;
        public string name;

        public TopMarketItemSlot(
            tk2dSpriteCollectionData spriteCollection,
            int spriteID,
            float changePercent,
            int currentValue,
            float iconScale,
            string name)
        {
            this.spriteCollection = spriteCollection;
            this.spriteID = spriteID;
            this.changePercent = changePercent;
            this.currentValue = currentValue;
            this.iconScale = iconScale;
            this.name = name;
        }
    }
    /// <summary>
    /// Filled only by CalculateTopItems; slots left null when fewer than five unlocked items match
    /// are shown blank by DisplayDaveScreen.
    /// </summary>
    private TopMarketItemSlot[] topItems;
    private TopMarketItemSlot[] bottomItems;

    /// <summary>
    /// Caches the text components that sit under each cost icon and each market row, and starts the
    /// screen empty with the graph hidden.
    /// </summary>
    private void Awake()
    {
        titleText.Text = string.Empty;
        HideMarketGraph();

        eggCostTexts = new SuperTextMesh[eggCostSprites.Length];
        for(int i = 0 ; i < eggCostTexts.Length ; i++)
        {
            // GetComponentInChildren also checks the sprite's own object before its children, and
            // leaves null in the slot when no text is found.
            eggCostTexts[i] = eggCostSprites[i].GetComponentInChildren<SuperTextMesh>();
        }

        toothCostTexts = new SuperTextMesh[toothCostSprites.Length];
        for(int i = 0 ; i < toothCostTexts.Length ; i++)
        {
            toothCostTexts[i] = toothCostSprites[i].GetComponentInChildren<SuperTextMesh>();
        }

        tankEggCostTexts = new SuperTextMesh[tankEggCostSprites.Length];
        for(int i = 0 ; i < tankEggCostTexts.Length ; i++)
        {
            tankEggCostTexts[i] = tankEggCostSprites[i].GetComponentInChildren<SuperTextMesh>();
        }

        tankToothCostTexts = new SuperTextMesh[tankToothCostSprites.Length];
        for(int i = 0 ; i < tankToothCostTexts.Length ; i++)
        {
            tankToothCostTexts[i] = tankToothCostSprites[i].GetComponentInChildren<SuperTextMesh>();
        }

        // Captured before any display code alters text colours, so it holds the colour set on the
        // title in the scene.
        defaultScreenTextColor = titleText.color;

        topItemsSprites = new tk2dSprite[TOP_COUNT];
        topItemsTexts = new SuperTextMesh[TOP_COUNT];
        for(int i = 0 ; i < TOP_COUNT ; i++)
        {
            // GetChild throws for an index at or past the child count, so each parent needs at
            // least TOP_COUNT children.
            Transform child = topItemsTransform.GetChild(i);
            topItemsSprites[i] = child.GetComponent<tk2dSprite>();
            topItemsTexts[i] = child.GetComponentInChildren<SuperTextMesh>();
        }

        bottomItemsSprites = new tk2dSprite[TOP_COUNT];
        bottomItemsTexts = new SuperTextMesh[TOP_COUNT];
        for(int i = 0 ; i < TOP_COUNT ; i++)
        {
            Transform child = bottomItemsTransform.GetChild(i);
            bottomItemsSprites[i] = child.GetComponent<tk2dSprite>();
            bottomItemsTexts[i] = child.GetComponentInChildren<SuperTextMesh>();
        }
    }

    /// <summary>
    /// Hides every panel and optional text, empties the title and hides the graph; each Display
    /// method calls this first, so only the parts it re-enables stay visible.
    /// </summary>
    public void ClearScreen()
    {
        titleText.Text = string.Empty;
        defaultCurrentValueText.gameObject.SetActive(false);
        collectedText.gameObject.SetActive(false);
        davePanel.SetActive(false);
        powerupsPanel.SetActive(false);
        toUnlockText.gameObject.SetActive(false);
        toUnlockCostText.gameObject.SetActive(false);
        waterTankPanel.SetActive(false);
        waterTankCompletePanel.SetActive(false);
        HideMarketGraph();
    }

    /// <summary>
    /// Builds topItems from the market's change list, then calls itself with reverse true to build
    /// bottomItems from the same changes sorted ascending. Each key is tested as a PowerUpType
    /// name, then a DragonToothType name, then an egg key on the shelves, else a scrap sprite name;
    /// only items found on the shelves and unlocked take a slot, and collection stops at TOP_COUNT.
    /// </summary>
    public void CalculateTopItems(bool reverse = false)
    {
        // Only the list being built is replaced; the other keeps its contents until its own pass.
        if(reverse)
            bottomItems = new TopMarketItemSlot[TOP_COUNT];
        else
            topItems = new TopMarketItemSlot[TOP_COUNT];

        // The non-reverse pass walks this dictionary in whatever order the market singleton
        // enumerates it.
        Dictionary<string,float> marketOrdered = LanteRia.Singleton<ScrapStockMarket>.instance.marketChangesOrdered;

        if(reverse)
        {
            // Filled by inserting entries in ascending change order; e.g. changes {a: 0.2, b:
            // -0.3, c: 0.05} are inserted as b, c, a, so the largest fall is tried first.
            marketOrdered = new Dictionary<string,float>();

            Dictionary<string,float> marketOrderedCopy = new Dictionary<string,float>(LanteRia.Singleton<ScrapStockMarket>.instance.marketChangesOrdered);
              
            if( marketOrderedCopy.Count > 0 )
            {
               foreach (KeyValuePair<string, float> item in marketOrderedCopy.OrderBy(x=>x.Value))
                {
                    marketOrdered.Add(item.Key, item.Value);
                }
            }
        }
        
        // Counts filled slots only, so skipped keys leave no gaps; it doubles as the write index.
        int counter = 0;
        foreach(KeyValuePair<string, float> entry in marketOrdered)
        {
            // Is a powerup, add it if unlocked
            if( Enum.IsDefined(typeof(PowerUpType), entry.Key) )
            {
                // Enum.IsDefined with a string matches an exact member name, so this Parse gets a
                // name known to exist.
                PowerUpType powerupType = (PowerUpType)Enum.Parse(typeof(PowerUpType), entry.Key);
                
                AppraiserPowerup item;
                // A powerup name missing from the shelves is skipped; the else-if chain means it
                // is never retried as a tooth, egg or scrap.
                if( shelves.powerupsByType.TryGetValue(powerupType, out item) )
                {
                    if( item.unlocked )
                    {
                        tk2dSpriteCollectionData spriteCollection = item.unlockedSprite.Collection;
                        int spriteId = item.unlockedSprite.spriteId;
                        float changePercent = entry.Value;
                        // Price in hundredths, formatted later by DisplayDaveScreen.
                        int currentValue = LanteRia.Singleton<ScrapStockMarket>.instance.GetPowerupValueToday(powerupType);

                        if(reverse)
                        {
                            bottomItems[counter] = new TopMarketItemSlot(
                                spriteCollection,
                                spriteId,
                                changePercent,
                                currentValue,
                                POWERUPS_ICON_SCALE,
                                item.powerupData.displayName
                            );
                        }
                        else
                        {
                            topItems[counter] = new TopMarketItemSlot(
                                spriteCollection,
                                spriteId,
                                changePercent,
                                currentValue,
                                POWERUPS_ICON_SCALE,
                                item.powerupData.displayName
                            );
                        }
                        
                        counter++;
                        // break leaves only the foreach, so the reverse call at the end still runs
                        // after a full list.
                        if( counter >= TOP_COUNT )
                        {
                            break;
                        }
                    }
                }
            }

            // Is a tooth, add it if unlocked
            else if( Enum.IsDefined(typeof(jPowerUpManager.DragonToothType), entry.Key) )
            {
                // Same exact-name match as the powerup branch, against the tooth enum.
                jPowerUpManager.DragonToothType toothType = (jPowerUpManager.DragonToothType)Enum.Parse( typeof(jPowerUpManager.DragonToothType), entry.Key);
                
                AppraiserTooth item;
                if( shelves.teethByType.TryGetValue(toothType, out item) )
                {
                    if( item.unlocked )
                    {
                        tk2dSpriteCollectionData spriteCollection = item.unlockedSprite.Collection;
                        int spriteId = item.unlockedSprite.spriteId;
                        float changePercent = entry.Value;
                        int currentValue = LanteRia.Singleton<ScrapStockMarket>.instance.GetToothValueToday(toothType);

                        if(reverse)
                        {
                            bottomItems[counter] = new TopMarketItemSlot(
                                spriteCollection,
                                spriteId,
                                changePercent,
                                currentValue,
                                TEETH_ICON_SCALE,
                                item.toothData.displayName
                            );
                        }
                        else
                        {
                            topItems[counter] = new TopMarketItemSlot(
                                spriteCollection,
                                spriteId,
                                changePercent,
                                currentValue,
                                TEETH_ICON_SCALE,
                                item.toothData.displayName
                            );
                        }
                        
                        counter++;
                        if( counter >= TOP_COUNT )
                        {
                            break;
                        }
                    }
                }
            }

            // Is an egg, add it if unlocked
            else if( shelves.eggsByType.ContainsKey(entry.Key) )
            {
                AppraiserEgg item;
                if( shelves.eggsByType.TryGetValue(entry.Key, out item) )
                {
                    if( item.unlocked )
                    {
                        tk2dSpriteCollectionData spriteCollection = item.unlockedSprite.Collection;
                        int spriteId = item.unlockedSprite.spriteId;
                        float changePercent = entry.Value;
                        int currentValue = LanteRia.Singleton<ScrapStockMarket>.instance.GetEggValueToday(entry.Key);

                        if(reverse)
                        {
                            bottomItems[counter] = new TopMarketItemSlot(
                                spriteCollection,
                                spriteId,
                                changePercent,
                                currentValue,
                                EGGS_ICON_SCALE,
                                item.eggData.displayName
                            );
                        }
                        else
                        {
                            topItems[counter] = new TopMarketItemSlot(
                                spriteCollection,
                                spriteId,
                                changePercent,
                                currentValue,
                                EGGS_ICON_SCALE,
                                item.eggData.displayName
                            );
                        }
                        
                        counter++;
                        if( counter >= TOP_COUNT )
                        {
                            break;
                        }
                    }
                }
            }
            
            // Is probably a scrap, and if not, it's not found
            else
            {
                AppraiserScrap item;
                // Keys that match no powerup, tooth, egg or scrap sprite name are dropped without
                // taking a slot.
                if( shelves.scrapsBySpriteName.ContainsKey(entry.Key) )
                {
                    if( shelves.scrapsBySpriteName.TryGetValue(entry.Key, out item) )
                    {
                        if( item.unlocked )
                        {
                            tk2dSpriteCollectionData spriteCollection = item.unlockedSprite.Collection;
                            int spriteId = item.unlockedSprite.spriteId;
                            float changePercent = entry.Value;
                            int currentValue = LanteRia.Singleton<ScrapStockMarket>.instance.GetScrapValueToday(entry.Key);

                            if(reverse)
                            {
                                bottomItems[counter] = new TopMarketItemSlot(
                                    spriteCollection,
                                    spriteId,
                                    changePercent,
                                    currentValue,
                                    SCRAPS_ICON_SCALE,
                                    item.scrapData.displayName
                                );
                            }
                            else
                            {
                                topItems[counter] = new TopMarketItemSlot(
                                    spriteCollection,
                                    spriteId,
                                    changePercent,
                                    currentValue,
                                    SCRAPS_ICON_SCALE,
                                    item.scrapData.displayName
                                );
                            }
                            
                            counter++;
                            if( counter >= TOP_COUNT )
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Recursion happens once: the inner call has reverse true and skips this, so one outer
        // call refreshes both lists.
        if(!reverse)
            CalculateTopItems(reverse: true);
    }

    /// <summary>
    /// Fills the market panel's two columns from topItems and bottomItems, which CalculateTopItems
    /// must have built beforehand.
    /// </summary>
    public void DisplayDaveScreen()
    {
        ClearScreen();

        // When the room flag is set, the screen is left fully cleared, title included.
        if(appraiserRoom.daveWantsNothingToDoWithYou)
            return;
        
        titleText.Text = "The Scrap Market";

        davePanel.SetActive(true);

		for(int i = 0 ; i < TOP_COUNT ; i++)
        {
            // Top items
            topItemsSprites[i].gameObject.SetActive(false);
            // Each row is blanked before use, so rows beyond the filled count show nothing.
            topItemsTexts[i].Text = string.Empty;

            TopMarketItemSlot topItem = topItems[i];
            if(topItem != null)
            {
                topItemsSprites[i].gameObject.SetActive(true);
                topItemsSprites[i].SetSprite(topItem.spriteCollection, topItem.spriteID);
                topItemsSprites[i].scale = Vector3.one * topItem.iconScale;

                string topText;
                
                // Price in hundredths divided by 100: 4250 shows as "42.50mL ", 123456 as "1,235mL
                // ".
                float currentValueLiters = (float)topItem.currentValue / 100f;
                topText = currentValueLiters.ToString( (currentValueLiters >= 1000f) ? STRING_FORMAT_OVER1K : STRING_FORMAT_UNDER1K ) + "mL ";

                // Zero counts as a rise. A fall switches the rest of the text to the red colour
                // and outline through SuperTextMesh tags; e.g. -0.0345 shows "- 3.45%" in red.
                if(topItem.changePercent >= 0f)
                {
                    topText += "+ ";
                }
                else
                {
                    topText += "<c=ScreenRed><m=OutlineRed>";
                    topText += "- ";
                }

                // changePercent is a fraction, so 0.125 prints as "12.50".
                topText += (Mathf.Abs(topItem.changePercent) * 100f).ToString("0.00");
                topText += "%";
                // These tags after the percent switch the colour and outline back to green.
                topText += "<c=ScreenGreen><m=OutlineGreen>";
                topItemsTexts[i].Text = topText;
            }

            // Bottom items
            bottomItemsSprites[i].gameObject.SetActive(false);
            bottomItemsTexts[i].Text = string.Empty;

            TopMarketItemSlot bottomItem = bottomItems[i];
            if(bottomItem != null)
            {
                bottomItemsSprites[i].gameObject.SetActive(true);
                bottomItemsSprites[i].SetSprite(bottomItem.spriteCollection, bottomItem.spriteID);
                bottomItemsSprites[i].scale = Vector3.one * bottomItem.iconScale;

                string bottomText;
                
                // Same formatting as the top column, for the list built in ascending order.
                float currentValueLiters = (float)bottomItem.currentValue / 100f;
                bottomText = currentValueLiters.ToString( (currentValueLiters >= 1000f) ? STRING_FORMAT_OVER1K : STRING_FORMAT_UNDER1K ) + "mL ";

                if(bottomItem.changePercent >= 0f)
                {
                    bottomText += "+ ";
                }
                else
                {
                    bottomText += "<c=ScreenRed><m=OutlineRed>";
                    bottomText += "- ";
                }

                bottomText += (Mathf.Abs(bottomItem.changePercent) * 100f).ToString("0.00");
                bottomText += "%";
                bottomText += "<c=ScreenGreen><m=OutlineGreen>";
                bottomItemsTexts[i].Text = bottomText;
            }
        }
    }

    /// <summary>
    /// Chooses one of three layouts: an unlock prompt for an upgradable powerup not yet unlocked,
    /// the price and market graph for one already upgraded or not upgradable, and otherwise the
    /// upgrade panel with egg, tooth and water costs set against what the player holds.
    /// </summary>
    public void DisplayPowerup(AppraiserPowerup item, bool forceShowUnlocked = false)
    {
        ClearScreen();

        string displayName = item.powerupData.displayName;
        // Upgraded powerups get " +" after their name.
        if( item.upgraded )
            displayName += " +";
        titleText.Text = displayName;

        int todaysValue = LanteRia.Singleton<ScrapStockMarket>.instance.GetPowerupValueToday(item.powerupType);
        ScrapStockMarket.MarketChange marketChange = LanteRia.Singleton<ScrapStockMarket>.instance.GetPowerupChangeToday(item.powerupData.powerupType);

        Color color = defaultScreenTextColor;

        // Item exists and is not unlocked yet
        if(item.upgradable && !item.unlocked && !forceShowUnlocked)
        {
            string toUnlockString = "To Unlock:\n" + item.powerupData.unlockString;
            // The purchase price prints as whole litres with separators, e.g. 2500 becomes
            // "2,500L".
            toUnlockString += " or pay " + item.powerupData.purchaseLiters.ToString(STRING_FORMAT_OVER1K) + "L of water.";
            
            toUnlockText.gameObject.SetActive(true);
            toUnlockText.Text = toUnlockString;
            
            // Amounts of 1000 or more are floored so the text and the comparison ignore the
            // fraction: 1234.7 becomes 1234, while 999.7 stays as is.
            float currentLiters = waterTank.currentWaterLiters;
            if( currentLiters >= 1000f)
                currentLiters = Mathf.Floor(currentLiters);

            string toUnlockCostString = string.Empty;
            // Only the held amount is dimmed, and only when below the price; the ScreenGreen tag
            // after it restores full colour for the rest.
            if( currentLiters < item.powerupData.purchaseLiters )
                toUnlockCostString += "<c=ScreenGreen_HalfAlpha>";
            toUnlockCostString += BillOfSale.WaterTextFormater(currentLiters);
            toUnlockCostString += "<c=ScreenGreen>";
            toUnlockCostString += " / ";
            toUnlockCostString += item.powerupData.purchaseLiters.ToString(STRING_FORMAT_OVER1K);
            toUnlockCostString += "L";

            toUnlockCostText.gameObject.SetActive(true);
            toUnlockCostText.Text = toUnlockCostString;
        }

        // We already have unlocked this item and it's not upgradable
        // Or it's upgraded 
        else if(item.upgraded || !item.upgradable)
        {
            // Show Cost to Trade in
            defaultCurrentValueText.gameObject.SetActive(true);
            // Shows the price and change line plus the market graph, with no cost panel.
            defaultCurrentValueText.Text = CurrentValueString(todaysValue, marketChange);
            ShowMarketGraph(item.powerupData.marketData);
        }

        // Upgradable
        // Unlocked
        // Not upgraded
        // Show the upgrade screen
        else 
        {
            // Reached for an unlocked, upgradable, not yet upgraded powerup, and also for a locked
            // upgradable one when forceShowUnlocked is true.
            powerupsPanel.SetActive(true);

            // Reset Eggs
            foreach(tk2dSprite eggCostSprite in eggCostSprites)
            {
                // Every slot is made invisible and emptied first, so slots beyond this powerup's
                // cost list stay hidden.
                eggCostSprite.color = Color.clear;
            }
            foreach(SuperTextMesh eggCostText in eggCostTexts)
            {
                eggCostText.Text = string.Empty;
            }

            // Reset Teeth
            foreach(tk2dSprite toothCostSprite in toothCostSprites)
            {
                toothCostSprite.color = Color.clear;
            }
            foreach(SuperTextMesh toothCostText in toothCostTexts)
            {
                toothCostText.Text = string.Empty;
            }

            // Show Eggs costs
            List<EggUpgradeCost> eggUpgradeCosts = item.powerupData.eggUpgradeCosts;
            // Costs fill slots from index 0, and each costed egg type must be a key in
            // shelves.eggsByType, since the indexer throws for a missing key.
            for(int i = 0 ; i < eggUpgradeCosts.Count ; i++)
            {
                eggCostSprites[i].color = Color.white;

                int spriteID = shelves.eggsByType[ eggUpgradeCosts[i].eggType ].unlockedSprite.spriteId;
                eggCostSprites[i].SetSprite(spriteID);

                int savedEggNum = 0;
                // A type the save lacks leaves 0. The text reads held/needed at full alpha when
                // enough is held, else half alpha: holding 2 of 3 shows "2/3" dimmed.
                LanteRia.Singleton<SavedGameManager>.instance.GetEggs().TryGetValue( eggUpgradeCosts[i].eggType, out savedEggNum );

                color = defaultScreenTextColor;
                color.a = ( savedEggNum >= eggUpgradeCosts[i].number ) ? 1f : 0.5f;
                eggCostTexts[i].color = color;

                eggCostTexts[i].Text = savedEggNum + "/" + eggUpgradeCosts[i].number;
            }

            // Show Teeth costs
            List<TeethUpgradeCost> teethUpgradeCosts = item.powerupData.teethUpgradeCosts;
            // Teeth fill their slots exactly as the eggs do, keyed through shelves.teethByType.
            for(int i = 0 ; i < teethUpgradeCosts.Count ; i++)
            {
                toothCostSprites[i].color = Color.white;

                int spriteID = shelves.teethByType[ teethUpgradeCosts[i].toothType ].unlockedSprite.spriteId;
                toothCostSprites[i].SetSprite(spriteID);

                int savedTeethNum = 0;
                LanteRia.Singleton<SavedGameManager>.instance.GetDragonTeeth().TryGetValue( teethUpgradeCosts[i].toothType, out savedTeethNum );

                color = defaultScreenTextColor;
                color.a = ( savedTeethNum >= teethUpgradeCosts[i].number ) ? 1f : 0.5f;
                toothCostTexts[i].color = color;

                toothCostTexts[i].Text = savedTeethNum + "/" + teethUpgradeCosts[i].number;
            }

            // Show Water trade in cost
            float currentLiters = waterTank.currentWaterLiters;
            if( currentLiters >= 1000f)
                currentLiters = Mathf.Floor(currentLiters);

            color = defaultScreenTextColor;
            color.a = currentLiters >= item.powerupData.waterUpgradeCostLiters ? 1f : 0.5f;
            waterCostText.color = color;

            string waterCostString = BillOfSale.WaterTextFormater(currentLiters);
            waterCostString += " / ";
            waterCostString += BillOfSale.WaterTextFormater(item.powerupData.waterUpgradeCostLiters);
            waterCostText.Text = waterCostString;

            // Show Upgrade Button
            bool meetsReqs = LanteRia.Singleton<SavedGameManager>.instance.CheckPowerupUpgrade(item);
            upgradeButtonText.color = meetsReqs ? defaultScreenTextColor : new Color(0f, 0f, 0f, 0.5f);
            // Rebuilt so the colour change is applied to the text mesh without changing its text.
            upgradeButtonText.Rebuild();

            // Keeps the outline's own RGB, changes only alpha, and writes the same colour to both
            // ends of the line.
            color = upgradeButtonOutline.startColor;
            color.a = meetsReqs ? 1f : 0.5f;
            upgradeButtonOutline.startColor = upgradeButtonOutline.endColor = color;

            // Show Current Value
            powerupCurrentValueText.Text = CurrentValueString(todaysValue, marketChange);
        }
    }

    /// <summary>
    /// Shows a scrap's price, graph and progress toward numForLobby. With numForLobby 10 and 7
    /// collected it reads "Collect 3 more to unlock in lobby."; at 10 or more it reads "Collected:
    /// 10" or the higher count.
    /// </summary>
    public void DisplayScrap(AppraiserScrap item)
    {
        ClearScreen();

        titleText.Text = item.scrapData.displayName;

        int todaysValue = LanteRia.Singleton<ScrapStockMarket>.instance.GetScrapValueToday(item.scrapData.spriteName);
        ScrapStockMarket.MarketChange marketChange = LanteRia.Singleton<ScrapStockMarket>.instance.GetScrapChangeToday(item.scrapData.spriteName);

        defaultCurrentValueText.gameObject.SetActive(true);
        defaultCurrentValueText.Text = CurrentValueString(todaysValue, marketChange);
        ShowMarketGraph(item.scrapData.marketData);

        int collectedScrapNum;
        // A missing key leaves the out value 0, so an uncollected scrap counts as none collected.
        LanteRia.Singleton<SavedGameManager>.instance.GetScraps().TryGetValue(item.scrapData.spriteName, out collectedScrapNum);
        string collectedString = string.Empty;
        if( collectedScrapNum >= item.scrapData.numForLobby )
        {
            collectedString = "Collected: " + collectedScrapNum.ToString();
        }
        else
        {
            int numLeft = item.scrapData.numForLobby - collectedScrapNum;
            collectedString = "Collect " + numLeft + " more to unlock in lobby.";
        }
        collectedText.gameObject.SetActive(true);
        collectedText.Text = collectedString;
    }

    /// <summary>
    /// Tooth view: price, change and graph as for scraps, with a plain collected count and no lobby
    /// threshold.
    /// </summary>
    public void DisplayTooth(AppraiserTooth item)
    {
        ClearScreen();

        titleText.Text = item.toothData.displayName;

        int todaysValue = LanteRia.Singleton<ScrapStockMarket>.instance.GetToothValueToday(item.toothData.toothType);
        ScrapStockMarket.MarketChange marketChange = LanteRia.Singleton<ScrapStockMarket>.instance.GetToothChangeToday(item.toothData.toothType);

        defaultCurrentValueText.gameObject.SetActive(true);
        defaultCurrentValueText.Text = CurrentValueString(todaysValue, marketChange);
        ShowMarketGraph(item.toothData.marketData);

        int collectedToothNum;
        // A tooth type absent from the save shows "Collected: 0".
        LanteRia.Singleton<SavedGameManager>.instance.GetDragonTeeth().TryGetValue(item.toothData.toothType, out collectedToothNum);
        collectedText.gameObject.SetActive(true);
        collectedText.Text = "Collected: " + collectedToothNum.ToString();
    }

    /// <summary>
    /// Egg view: price, change, graph and the saved count, which is 0 when the save has no entry
    /// under item.dragon.
    /// </summary>
    public void DisplayEgg(AppraiserEgg item)
    {
        ClearScreen();

        titleText.Text = item.eggData.displayName;

        int todaysValue = LanteRia.Singleton<ScrapStockMarket>.instance.GetEggValueToday(item.eggData.eggType);
        ScrapStockMarket.MarketChange marketChange = LanteRia.Singleton<ScrapStockMarket>.instance.GetEggChangeToday(item.eggData.eggType);

        defaultCurrentValueText.gameObject.SetActive(true);
        defaultCurrentValueText.Text = CurrentValueString(todaysValue, marketChange);
        ShowMarketGraph(item.eggData.marketData);

        int collectedEggNum;
        LanteRia.Singleton<SavedGameManager>.instance.GetEggs().TryGetValue(item.dragon, out collectedEggNum);
        collectedText.gameObject.SetActive(true);
        collectedText.Text = "Collected: " + collectedEggNum.ToString();
    }

    /// <summary>
    /// Shows fill percent and held / max water, then either the complete panel when no larger tank
    /// is listed, or the current level's egg, tooth and water costs with an upgrade button naming
    /// the next capacity.
    /// </summary>
    public void DisplayWaterTank()
    {
        ClearScreen();

        titleText.Text = "Water Tank";

        // "#00" keeps at least two digits and rounds: 450 of 1200 litres is 37.5, shown as "38%
        // Full", and 5 as "05% Full".
        waterTankPercentText.Text = (waterTank.currentWaterLiters / waterTank.maxWaterLiters * 100f).ToString("#00") + "% Full";

        defaultCurrentValueText.gameObject.SetActive(true);

        string bottomText = BillOfSale.WaterTextFormater(waterTank.currentWaterLiters);
        bottomText += " / ";
        bottomText += BillOfSale.WaterTextFormater(waterTank.maxWaterLiters);

        defaultCurrentValueText.Text = bottomText;
        
        // The next level must exist in waterTankUpgrades. With four entries, level 3 shows the
        // complete panel, while level 2 shows entry 2's costs and offers entry 3's capacity; this
        // keeps the currentLevel + 1 lookup below in range.
        if( waterTank.currentLevel + 1 >= scrapTable.waterTankUpgrades.Count )
        {
            waterTankCompletePanel.SetActive(true);
            return;
        }

        waterTankPanel.SetActive(true);

        Color color = defaultScreenTextColor;

        // Reset Eggs
        foreach(tk2dSprite eggCostSprite in tankEggCostSprites)
        {
            // Slots are cleared first so only this level's costs appear.
            eggCostSprite.color = Color.clear;
        }
        foreach(SuperTextMesh eggCostText in tankEggCostTexts)
        {
            eggCostText.Text = string.Empty;
        }

        // Reset Teeth
        foreach(tk2dSprite toothCostSprite in tankToothCostSprites)
        {
            toothCostSprite.color = Color.clear;
        }
        foreach(SuperTextMesh toothCostText in tankToothCostTexts)
        {
            toothCostText.Text = string.Empty;
        }

        // Show Eggs costs
        List<EggUpgradeCost> eggCosts = scrapTable.waterTankUpgrades[waterTank.currentLevel].eggUpgradeCosts;
        for(int i = 0 ; i < eggCosts.Count ; i++)
        {
            tankEggCostSprites[i].color = Color.white;

            // Each costed egg type must be on the shelves, or the indexer throws.
            int spriteID = shelves.eggsByType[ eggCosts[i].eggType ].unlockedSprite.spriteId;
            tankEggCostSprites[i].SetSprite(spriteID);

            int savedEggNum = 0;
            LanteRia.Singleton<SavedGameManager>.instance.GetEggs().TryGetValue( eggCosts[i].eggType, out savedEggNum );
            tankEggCostTexts[i].Text = savedEggNum + "/" + eggCosts[i].number;

            // Dimmed to half alpha when fewer are held than needed, as on the powerup panel.
            color = defaultScreenTextColor;
            color.a = ( savedEggNum >= eggCosts[i].number ) ? 1f : 0.5f;
            tankEggCostTexts[i].color = color;

            tankEggCostTexts[i].Text = savedEggNum + "/" + eggCosts[i].number;
        }

        // Show Teeth costs
        List<TeethUpgradeCost> teethUpgradeCosts = scrapTable.waterTankUpgrades[waterTank.currentLevel].teethUpgradeCosts;
        for(int i = 0 ; i < teethUpgradeCosts.Count ; i++)
        {
            tankToothCostSprites[i].color = Color.white;

            int spriteID = shelves.teethByType[ teethUpgradeCosts[i].toothType ].unlockedSprite.spriteId;
            tankToothCostSprites[i].SetSprite(spriteID);

            int savedTeethNum = 0;
            LanteRia.Singleton<SavedGameManager>.instance.GetDragonTeeth().TryGetValue( teethUpgradeCosts[i].toothType, out savedTeethNum );
            tankToothCostTexts[i].Text = savedTeethNum + "/" + teethUpgradeCosts[i].number;

            // Same half-alpha rule for teeth.
            color = defaultScreenTextColor;
            color.a = ( savedTeethNum >= teethUpgradeCosts[i].number ) ? 1f : 0.5f;
            tankToothCostTexts[i].color = color;

            tankToothCostTexts[i].Text = savedTeethNum + "/" + teethUpgradeCosts[i].number;
        }

        // Show Water upgrade cost
        string tankWaterCostString = BillOfSale.WaterTextFormater(waterTank.currentWaterLiters);
        tankWaterCostString += " / ";
        tankWaterCostString += scrapTable.waterTankUpgrades[waterTank.currentLevel].waterUpgradeCostLiters.ToString(STRING_FORMAT_OVER1K);
        tankWaterCostString += "L";
        tankWaterCostText.Text = tankWaterCostString;

        color = defaultScreenTextColor;
        // Compared unfloored, so 4999.6 held against a 5000 price stays dimmed.
        color.a = (waterTank.currentWaterLiters >= scrapTable.waterTankUpgrades[waterTank.currentLevel].waterUpgradeCostLiters) ? 1f : 0.5f;
        tankWaterCostText.color = color;

        // Show upgrade to text
        LanteRia.Singleton<SavedGameManager>.instance.CheckCanAffordTankUpgrade();
        tankUpgradeButtonText.color = waterTank.canAffordUpgrade ? defaultScreenTextColor : new Color(0f, 0f, 0f, 0.25f);
        tankUpgradeButtonText.Rebuild();

        color = tankUpgradeButtonOutline.startColor;
        color.a = waterTank.canAffordUpgrade ? 1f : 0.5f;
        tankUpgradeButtonOutline.startColor = tankUpgradeButtonOutline.endColor = color;

        // In range because of the level check above.
        float upgradeAmount = scrapTable.waterTankUpgrades[waterTank.currentLevel + 1].maxWaterLiters;
        tankUpgradeButtonText.Text = "UPGRADE TO: \n" + upgradeAmount.ToString(STRING_FORMAT_OVER1K) + "L TANK";
    }

    /// <summary>
    /// Picks which text CountdownWater animates: the default value line, the upgrade water cost, or
    /// the unlock cost.
    /// </summary>
    public enum WaterTextMesh
    {
        DefaultValueText,
        Upgrade,
        Purchase
    }
    /// <summary>
    /// Tweens the displayed water from the tank's current litres down by toSpend over time seconds,
    /// redrawing the chosen text each update as "amount / max". It does not change
    /// waterTank.currentWaterLiters; callers can yield on it to wait for the tween to end.
    /// </summary>
    public IEnumerator CountdownWater(float toSpend, float time, WaterTextMesh textMeshType)
    {
        SuperTextMesh textMesh = defaultCurrentValueText;
        switch(textMeshType)
        {
            case WaterTextMesh.DefaultValueText:
                textMesh = defaultCurrentValueText;
                break;
            case WaterTextMesh.Upgrade:
                textMesh = waterCostText;
                break;
            case WaterTextMesh.Purchase:
                textMesh = toUnlockCostText;
                break;
            default:
                break;
        }
        
        // Target computed once at the start, e.g. 3000 held and 1200 spent tweens the text from
        // 3000 to 1800.
        float toAmount = waterTank.currentWaterLiters - toSpend;
        waterCounter = waterTank.currentWaterLiters;

        // readDelay is zeroed so each update's text appears at once, then restored once the tween
        // completes.
        float saveDelay = textMesh.readDelay;
        textMesh.readDelay = 0f;

        // The getter and setter route the tween through waterCounter, which WaterTweenUpdate
        // formats on every update.
        yield return DOTween.To( ()=> waterCounter, x=> waterCounter = x, toAmount, time)
            .OnUpdate(()=> WaterTweenUpdate(textMesh) )
            .WaitForCompletion();

        textMesh.readDelay = saveDelay;
    }

    /// <summary>
    /// Holds the tweened value between CountdownWater's setter and WaterTweenUpdate.
    /// </summary>
    private float waterCounter;
    private void WaterTweenUpdate(SuperTextMesh textMesh)
    {
        string waterCountText = BillOfSale.WaterTextFormater(waterCounter);
        waterCountText += " / ";
        waterCountText += BillOfSale.WaterTextFormater(waterTank.maxWaterLiters, false, false, false);
        textMesh.Text = waterCountText;
    }

    /// <summary>
    /// Starts a countdown on each cost slot's text, one frame apart, waits three seconds, then
    /// subtracts every cost from a copy of the saved teeth and stores it. forTank picks the slot
    /// array, cost i uses slot i, and every costed tooth type must already be in the save, since
    /// the indexer throws otherwise.
    /// </summary>
    public IEnumerator SpendTeethAndCountDown(List<TeethUpgradeCost> teethCosts, bool forTank)
    {
        // Snapshot taken before the wait; whatever the save holds at storing time is replaced by
        // this copy minus the costs.
        Dictionary<jPowerUpManager.DragonToothType,int> teethDict = new Dictionary<jPowerUpManager.DragonToothType,int>( LanteRia.Singleton<SavedGameManager>.instance.GetDragonTeeth() );

        for( int i = 0; i < teethCosts.Count; i++)
        {
            int fromNum = LanteRia.Singleton<SavedGameManager>.instance.GetDragonTeeth()[ teethCosts[i].toothType ];
            StartCoroutine( CountdownCostItem(forTank ? tankToothCostTexts[i] : toothCostTexts[i], fromNum, 3f, teethCosts[i].number) );
            yield return null;
        }
        
        // Three seconds matches the countdown length passed to CountdownCostItem, so storing
        // follows the counters finishing.
        float timer = 0f;
        while( timer < 3f)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        foreach(TeethUpgradeCost teethCost in teethCosts)
        {
            // A type listed twice is subtracted twice.
            teethDict[ teethCost.toothType ] -= teethCost.number;
        }

        LanteRia.Singleton<SavedGameManager>.instance.StoreDragonTeeth( teethDict );
    }

    /// <summary>
    /// Egg version of SpendTeethAndCountDown; here all countdowns start in the same frame.
    /// </summary>
    public IEnumerator SpendEggsAndCountDown(List<EggUpgradeCost> eggCosts, bool forTank)
    {
        Dictionary<string,int> eggsDict = new Dictionary<string,int>( LanteRia.Singleton<SavedGameManager>.instance.GetEggs() );

        for( int i = 0; i < eggCosts.Count; i++)
        {
            int fromNum = LanteRia.Singleton<SavedGameManager>.instance.GetEggs()[ eggCosts[i].eggType ];
            StartCoroutine( CountdownCostItem(forTank ? tankEggCostTexts[i] : eggCostTexts[i], fromNum, 3f, eggCosts[i].number) );
        }
        
        float timer = 0f;
        while( timer < 3f)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        foreach(EggUpgradeCost eggCost in eggCosts)
        {
            eggsDict[ eggCost.eggType ] -= eggCost.number;
        }

        // Stores the reduced copy as the new saved egg counts.
        LanteRia.Singleton<SavedGameManager>.instance.StoreEggs( eggsDict );
    }

    /// <summary>
    /// Ticks a slot's text down by one, costNum times, spread evenly over time seconds, showing
    /// held/needed each tick. With time 3, costNum 4 and fromNum 10 it ticks every 0.75 s showing
    /// 9/4, 8/4, 7/4, 6/4; with costNum 0 the loop never runs.
    /// </summary>
    private IEnumerator CountdownCostItem(SuperTextMesh textMesh, int fromNum, float time, int costNum)
    {
        float saveDelay = textMesh.readDelay;
        textMesh.readDelay = 0f;

        float interval = time / (float)costNum;

        int counter = fromNum;
        for( int j = 0; j < costNum; j++ )
        {
            float timer = 0f;
            while(timer < interval)
            {
                yield return null;
                timer += Time.deltaTime;
            }

            counter -= 1;
            // Clamped so the shown count never drops below zero.
            if( counter < 0 )
                counter = 0;
            textMesh.Text = counter + "/" + costNum;
        }

        textMesh.readDelay = saveDelay;
    }

    /// <summary>
    /// Builds "Today's Value: price change" with the price in hundredths divided by 100: 4250 with
    /// changePercent 0.1 gives "Today's Value: 42.50mL + 10.00%". With showPercent false the change
    /// shows as an amount in parentheses, e.g. "(+ 0.50mL)" for a changeValue of 50; every caller
    /// here uses the default.
    /// </summary>
    private string CurrentValueString(int todaysValue, ScrapStockMarket.MarketChange marketChange, bool showPercent = true)
    {
        float valueLiters = (float)todaysValue / 100f;
        string topText = valueLiters.ToString( (valueLiters >= 1000f) ? STRING_FORMAT_OVER1K : STRING_FORMAT_UNDER1K ) + "mL";

        string bottomText = string.Empty;

        if(!showPercent)
            bottomText += "(";

        // The sign comes from changeValue, zero counting as a rise; a fall turns the rest red
        // until the closing green tags.
        if(marketChange.changeValue >= 0)
        {
            bottomText += "+ ";
        }
        else
        {
            bottomText += "<c=ScreenRed><m=OutlineRed>";
            bottomText += "- ";
        }

        if(showPercent)
        {
            bottomText += (Mathf.Abs(marketChange.changePercent) * 100f).ToString(STRING_FORMAT_UNDER1K);
            bottomText += "%";
            bottomText += "<c=ScreenGreen><m=OutlineGreen>";
        }
        else
        {
            float changeValuesLiters = Mathf.Abs( (float)marketChange.changeValue / 100f );
            bottomText += changeValuesLiters.ToString( (changeValuesLiters >= 1000f) ? STRING_FORMAT_OVER1K : STRING_FORMAT_UNDER1K );
            bottomText += "mL";
            bottomText += "<c=ScreenGreen><m=OutlineGreen>";
            bottomText += ")";
        }

        return "Today's Value: " + topText + " " + bottomText;
    }

    /// <summary>
    /// Sets graphShowing and activates the graph before asking it to draw the given data.
    /// </summary>
    private void ShowMarketGraph(MarketData marketData)
    {
        marketGraph.graphShowing = true;
        marketGraph.gameObject.SetActive(true);
        marketGraph.DisplayGraph(marketData);
    }

    /// <summary>
    /// Flag and active state change together in both methods so they stay in step.
    /// </summary>
    private void HideMarketGraph()
    {
        marketGraph.graphShowing = false;
        marketGraph.gameObject.SetActive(false);
    }
}
