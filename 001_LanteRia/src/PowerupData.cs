using System;
using System.Collections.Generic;

/// <summary>
/// purchaseLiters of 0 means it can't be bought and is only unlocked by playing (unlockString says
/// how).
/// </summary>
[Serializable]
public class PowerupData
{
    public PowerUpType powerupType;
    public string displayName;
    public string unlockString;
    public float purchaseLiters;

    [UnityEngine.Header("Upgrade")]
    public float waterUpgradeCostLiters;
    public List<TeethUpgradeCost> teethUpgradeCosts = new List<TeethUpgradeCost>();
    public List<EggUpgradeCost> eggUpgradeCosts = new List<EggUpgradeCost>();

    public MarketData marketData = new MarketData();
}
