using System;

/// <summary>
/// Eggs an upgrade costs: number eggs of eggType, the dragon string the saved egg counts are kept
/// under.
/// </summary>
[Serializable]
public class EggUpgradeCost
{
    public string eggType;
    public int number;
}
