using System;

/// <summary>
/// How one item trades on the scrap stock market. Values are in the market's unit, hundredths of
/// a mL (the unit of the saved water), so a baseValue of 2500 is worth 25 mL on an average day.
/// </summary>
[Serializable]
public class MarketData
{
    public int baseValue;
    /// <summary>
    /// The most a day's value strays from baseValue, as a fraction: 0.2 keeps it within 20% of it.
    /// </summary>
    public float volatility;
}
