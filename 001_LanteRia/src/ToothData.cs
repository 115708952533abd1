using System;

/// <summary>
/// A dragon tooth as the appraiser shows and prices it.
/// </summary>
[Serializable]
public class ToothData
{
    public jPowerUpManager.DragonToothType toothType;
    public string displayName;
    public MarketData marketData = new MarketData();
}
