using System;

[Serializable]
public class EggData
{
    public string eggType; // the dragon string the saved egg counts, the market and AppraiserEgg.dragon use
    public string displayName;
    public MarketData marketData = new MarketData();
}
