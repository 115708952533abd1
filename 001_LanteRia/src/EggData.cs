using System;

/// <summary>
/// A dragon egg as the appraiser shows and prices it. eggType is the dragon string the saved egg
/// counts, the market and AppraiserEgg.dragon use.
/// </summary>
[Serializable]
public class EggData
{
    public string eggType;
    public string displayName;
    public MarketData marketData = new MarketData();
}
