/*
 * Keeps counts of collected items in five dictionaries keyed by sprite name, one per item type.
 * InitInventory creates them and must run before AddToInventory or the getters. AddToInventory
 * picks a dictionary by type, then either bumps the count of an existing entry or creates one with
 * count 1 and the matching sprite collection. The getters merge dictionaries into a new one, with
 * earlier sources winning on a shared key. TypeToSpriteScale gives the display scale per type.
 */
using LanteRia;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// One collected item kind with its water value, count and sprite collection; AddToInventory sets
/// the count and collection after construction.
/// </summary>
public class InventoryItemData {
    public InventoryItemData(string spriteName, int waterValue, InventoryItemType type) {
        this.spriteName = spriteName;
        this.waterValue = waterValue;
        numberCollected = numberCollected;
        this.type = type;
    }
    public string spriteName            { get; private set; }
    public int waterValue               { get; private set; }
    public int numberCollected          { get; set; }
    public tk2dSpriteCollectionData spriteCollection    { get; set; }
    public InventoryItemType type                       { get; private set; }

}

public class Inventory : Singleton<Inventory>
{
    public const float SPRITE_SCALE_SCRAPS  = 500f;
    public const float SPRITE_SCALE_EGGS    = 9f;
    public const float SPRITE_SCALE_TEETH   = 50f;
    public const float SPRITE_SCALE_POWERUPS= 9f;

    #region INTERACTIVE REFS and Vars
	[Header("Inventory Item")]
	public GameObject itemPrefab;

    [Header("Sprite Collections")]
    [SerializeField] tk2dSpriteCollectionData scrapsCollection;
    [SerializeField] tk2dSpriteCollectionData eggsCollection;
    [SerializeField] tk2dSpriteCollectionData teethCollection;
    [SerializeField] tk2dSpriteCollectionData powerupsCollection;

    public Dictionary<string, InventoryItemData> scraps    { get; private set; }
    public Dictionary<string, InventoryItemData> rareScraps    { get; private set; }
    public Dictionary<string, InventoryItemData> teeth         { get; private set; }
    public Dictionary<string, InventoryItemData> eggs          { get; private set; }
    public Dictionary<string, InventoryItemData> special       { get; private set; }
    #endregion

    /// <summary>
    /// Rare scraps share the scrap scale and Special uses the egg scale; any other type gets 1.
    /// </summary>
    public static float TypeToSpriteScale(InventoryItemType type)
    {
        switch (type) {
            case InventoryItemType.Scrap: return SPRITE_SCALE_SCRAPS;
            case InventoryItemType.RareScrap: return SPRITE_SCALE_SCRAPS;
            case InventoryItemType.Tooth: return SPRITE_SCALE_TEETH;
            case InventoryItemType.Egg: return SPRITE_SCALE_EGGS;
            case InventoryItemType.Special: return SPRITE_SCALE_EGGS;
        }
        return 1f;
    }

    // Needs to be called once at the beginning of the game
    public void InitInventory()
    {
        scraps = new Dictionary<string, InventoryItemData>();
        rareScraps = new Dictionary<string, InventoryItemData>();
        teeth = new Dictionary<string, InventoryItemData>();
        eggs = new Dictionary<string, InventoryItemData>();
        special = new Dictionary<string, InventoryItemData>();
    }

    public void AddToInventory(string spriteName, int waterValue, InventoryItemType type)
    {
        // Scrap, and any type not named below, goes to scraps.
        Dictionary<string, InventoryItemData> d = scraps;
        if (type == InventoryItemType.RareScrap) {
            d = rareScraps;
        } else if (type == InventoryItemType.Tooth) {
            d = teeth;
        } else if (type == InventoryItemType.Egg) {
            d = eggs;
        } else if (type == InventoryItemType.Special) {
            d = special;
        }
        
        InventoryItemData id;
        // A repeat keeps the first entry, so its waterValue stays as first added.
        if (d.TryGetValue(spriteName, out id)) {
            id.numberCollected++;
        } else {
            id = new InventoryItemData(spriteName, waterValue, type);
            id.numberCollected = 1;

            // Special items take the power-up collection.
            if (type == InventoryItemType.Scrap || type == InventoryItemType.RareScrap) {
                id.spriteCollection = scrapsCollection;
            } else if (type == InventoryItemType.Egg) {
                id.spriteCollection = eggsCollection;
            } else if (type == InventoryItemType.Tooth) {
                id.spriteCollection = teethCollection;
            } else if (type == InventoryItemType.Special) {
                id.spriteCollection = powerupsCollection;
            }

            d.Add(spriteName, id);
        }
    }

    public Dictionary<string, InventoryItemData> GetAllScrapsAndSpecials()
    {
        // Copies special first, then adds rare scraps and scraps only under new keys, so on a
        // shared name the special entry wins. The entries are the same objects, so counts changed
        // through the result change the inventory.
        Dictionary<string, InventoryItemData> dict = new Dictionary<string, InventoryItemData>(special);
        foreach (KeyValuePair<string, InventoryItemData> pair in rareScraps) {
            if (!dict.ContainsKey(pair.Key)) {
                dict.Add(pair.Key, pair.Value);
            }
        }
        foreach (KeyValuePair<string, InventoryItemData> pair in scraps) {
            if (!dict.ContainsKey(pair.Key)) {
                dict.Add(pair.Key, pair.Value);
            }
        }
        return dict;
    }
    
    public Dictionary<string, InventoryItemData> GetAllScraps()
    {
        // Same merge as above, with rare scraps winning over scraps on a shared name.
        Dictionary<string, InventoryItemData> dict = new Dictionary<string, InventoryItemData>(rareScraps);
        foreach (KeyValuePair<string, InventoryItemData> pair in scraps) {
            if (!dict.ContainsKey(pair.Key)) {
                dict.Add(pair.Key, pair.Value);
            }
        }
        return dict;
    }
}
