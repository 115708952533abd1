using System;
using System.Collections.Generic;

/// <summary>
/// One water tank level: its capacity, and what upgrading from it to the next level costs. The
/// last entry of ScrapTable.waterTankUpgrades is the full tank, whose costs are never read.
/// </summary>
[Serializable]
public class TankUpgradeCost
{
    public float maxWaterLiters;
    public float waterUpgradeCostLiters;
    public List<TeethUpgradeCost> teethUpgradeCosts = new List<TeethUpgradeCost>();
    public List<EggUpgradeCost> eggUpgradeCosts = new List<EggUpgradeCost>();
    /// <summary>
    /// When set, the appraiser room makes this upgrade by itself as soon as it is affordable.
    /// </summary>
    public bool forcedUpgrade;
}
