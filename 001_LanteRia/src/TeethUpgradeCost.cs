/*
 * One entry of an upgrade's tooth cost: a tooth type and its count.
 */
using System;

[Serializable]
public class TeethUpgradeCost
{
    public jPowerUpManager.DragonToothType toothType;
    public int number;
}
