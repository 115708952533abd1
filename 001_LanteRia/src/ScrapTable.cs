/*
 * Holds the game's editable lists of scraps, powerups, teeth, eggs and water tank levels as an
 * asset. It exposes dictionary lookups keyed by sprite name, powerup type, tooth type and egg
 * type. Every lookup property calls BuildLookups, which fills all four dictionaries on the first
 * read and returns at once after that.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lookups are built from the lists on first read, so fill the lists before reading any of
/// them.
/// </summary>
[CreateAssetMenu(fileName = "Scrap Table", menuName = "LanteRia/Scrap Table")]
public class ScrapTable : ScriptableObject
{
    public List<ScrapData> scrapList = new List<ScrapData>();
    public List<PowerupData> powerupList = new List<PowerupData>();
    public List<ToothData> toothList = new List<ToothData>();
    public List<EggData> eggList = new List<EggData>();
    public List<TankUpgradeCost> waterTankUpgrades = new List<TankUpgradeCost>(); // one entry per tank level, from level 0

    private Dictionary<string, ScrapData> _scrapDataBySpriteName;
    private Dictionary<PowerUpType, PowerupData> _powerupDataByType;
    private Dictionary<jPowerUpManager.DragonToothType, ToothData> _toothDataByType;
    private Dictionary<string, EggData> _eggDataByType;

    public Dictionary<string, ScrapData> scrapDataBySpriteName
    {
        get
        {
            BuildLookups();
            return _scrapDataBySpriteName;
        }
    }

    public Dictionary<PowerUpType, PowerupData> powerupDataByType
    {
        get
        {
            BuildLookups();
            return _powerupDataByType;
        }
    }

    public Dictionary<jPowerUpManager.DragonToothType, ToothData> toothDataByType
    {
        get
        {
            BuildLookups();
            return _toothDataByType;
        }
    }

    public Dictionary<string, EggData> eggDataByType
    {
        get
        {
            BuildLookups();
            return _eggDataByType;
        }
    }

    private void BuildLookups()
    {
        // Only the scrap dictionary is checked, because all four are created in the same call.
        // Entries added to the lists after that first read are missing from the lookups.
        if (_scrapDataBySpriteName != null)
        {
            return;
        }

        _scrapDataBySpriteName = new Dictionary<string, ScrapData>();
        foreach (ScrapData scrapData in scrapList)
        {
            // A duplicate key does not throw; the last entry in the list wins. A null spriteName
            // or eggType would throw here, since a dictionary key cannot be null.
            _scrapDataBySpriteName[scrapData.spriteName] = scrapData;
        }
        _powerupDataByType = new Dictionary<PowerUpType, PowerupData>();
        foreach (PowerupData powerupData in powerupList)
        {
            _powerupDataByType[powerupData.powerupType] = powerupData;
        }
        _toothDataByType = new Dictionary<jPowerUpManager.DragonToothType, ToothData>();
        foreach (ToothData toothData in toothList)
        {
            _toothDataByType[toothData.toothType] = toothData;
        }
        _eggDataByType = new Dictionary<string, EggData>();
        foreach (EggData eggData in eggList)
        {
            _eggDataByType[eggData.eggType] = eggData;
        }
    }
}
