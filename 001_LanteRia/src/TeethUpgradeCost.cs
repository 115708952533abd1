using System;

/// <summary>
/// Teeth an upgrade costs: number teeth of toothType.
/// </summary>
[Serializable]
public class TeethUpgradeCost
{
    public jPowerUpManager.DragonToothType toothType;
    public int number;
}
