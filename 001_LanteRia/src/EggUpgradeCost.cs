using System;

[Serializable]
public class EggUpgradeCost
{
    public string eggType;
    public int number;
}
