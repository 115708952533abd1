using System;
using System.Collections.Generic;

/// <summary>
/// The last entry of ScrapTable.waterTankUpgrades is the full tank, whose costs are never read.
/// </summary>
[Serializable]
public class TankUpgradeCost
{
    public float maxWaterLiters;
    public float waterUpgradeCostLiters;
    public List<TeethUpgradeCost> teethUpgradeCosts = new List<TeethUpgradeCost>();
    public List<EggUpgradeCost> eggUpgradeCosts = new List<EggUpgradeCost>();
    public bool forcedUpgrade; // the appraiser room makes this upgrade by itself as soon as it is affordable
}
