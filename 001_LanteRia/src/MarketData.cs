using System;

/// <summary>
/// Values are in hundredths of a mL, the unit of the saved water: a baseValue of 2500 is 25 mL on
/// an average day.
/// </summary>
[Serializable]
public class MarketData
{
    public int baseValue;
    public float volatility; // the most a day's value strays from baseValue, as a fraction: 0.2 is 20%
}
