/*
 * Display name and market pricing data for one dragon tooth type.
 */
using System;

[Serializable]
public class ToothData
{
    public jPowerUpManager.DragonToothType toothType;
    public string displayName;
    public MarketData marketData = new MarketData();
}
