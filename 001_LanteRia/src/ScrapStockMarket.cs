/*
 * Prices each named entry of the ScrapTable for any day from its MarketData and a hash of its name
 * and the day number. Nothing is stored, so the same data gives the same price for a given day.
 * The name lookups are built lazily, once, from the table, and every price read goes through
 * GetValue, which builds them first. A day's change compares it with the day before, and
 * marketChangesOrdered caches today's changes sorted from the largest rise to the largest fall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A day's prices are the same all day and for every player. Values are in hundredths of a mL, the
/// unit of the saved water: 2500 is 25 mL.
/// </summary>
public class ScrapStockMarket : LanteRia.Singleton<ScrapStockMarket>
{
    public struct MarketChange
    {
        public int changeValue;
        public float changePercent; // a fraction of yesterday's value: 0.05 is up 5%
    }

    [SerializeField] private ScrapTable scrapTable;

    /// <summary>
    /// Both maps are filled together in AddToMarket; the reverse map lets GetValueDaysAgo find a
    /// price from a MarketData reference alone.
    /// </summary>
    private Dictionary<string, MarketData> marketDataByName;
    private Dictionary<MarketData, string> nameByMarketData;

    /// <summary>
    /// Holds the changes of the day in changesOrderedDay, inserted in descending changePercent
    /// order; -1 means it was never built.
    /// </summary>
    private Dictionary<string, float> changesOrdered;
    private int changesOrderedDay = -1;

    public Dictionary<string, float> marketChangesOrdered
    {
        get
        {
            int today = Today();
            // Rebuilt on first read and whenever Today() has moved on, such as after local
            // midnight.
            if (changesOrdered == null || changesOrderedDay != today)
            {
                BuildMarket();
                changesOrdered = new Dictionary<string, float>();
                foreach (KeyValuePair<string, float> change in marketDataByName.Keys
                    .Select(name => new KeyValuePair<string, float>(name, GetChange(name, today).changePercent))
                    .OrderByDescending(change => change.Value))
                {
                    changesOrdered.Add(change.Key, change.Value);
                }
                changesOrderedDay = today;
            }
            return changesOrdered;
        }
    }

    public int numTotalScraps
    {
        get
        {
            return scrapTable.scrapList.Count(scrapData => !scrapData.IGNORE);
        }
    }

    public int GetScrapValueToday(string spriteName)
    {
        return GetValue(spriteName, Today());
    }

    public int GetToothValueToday(jPowerUpManager.DragonToothType toothType)
    {
        return GetValue(toothType.ToString(), Today());
    }

    public int GetEggValueToday(string eggType)
    {
        return GetValue(eggType, Today());
    }

    public int GetPowerupValueToday(PowerUpType powerupType)
    {
        return GetValue(powerupType.ToString(), Today());
    }

    public MarketChange GetScrapChangeToday(string spriteName)
    {
        return GetChange(spriteName, Today());
    }

    public MarketChange GetToothChangeToday(jPowerUpManager.DragonToothType toothType)
    {
        return GetChange(toothType.ToString(), Today());
    }

    public MarketChange GetEggChangeToday(string eggType)
    {
        return GetChange(eggType, Today());
    }

    public MarketChange GetPowerupChangeToday(PowerUpType powerupType)
    {
        return GetChange(powerupType.ToString(), Today());
    }

    public int GetValueDaysAgo(MarketData marketData, int daysAgo)
    {
        // nameByMarketData is null until the market is built. A null or unregistered MarketData
        // prices at 0, and daysAgo 1 gives yesterday.
        BuildMarket();
        string name;
        if (marketData == null || !nameByMarketData.TryGetValue(marketData, out name))
        {
            return 0;
        }
        return GetValue(name, Today() - daysAgo);
    }

    private MarketChange GetChange(string name, int day)
    {
        int value = GetValue(name, day);
        int yesterdaysValue = GetValue(name, day - 1);
        MarketChange change = new MarketChange();
        change.changeValue = value - yesterdaysValue;
        // A zero yesterday would divide by zero, so the percent is reported as 0. For example,
        // 2000 to 2100 gives changeValue 100 and changePercent 0.05.
        change.changePercent = yesterdaysValue != 0 ? change.changeValue / (float)yesterdaysValue : 0f;
        return change;
    }

    private int GetValue(string name, int day)
    {
        BuildMarket();
        MarketData marketData;
        if (name == null || !marketDataByName.TryGetValue(name, out marketData))
        {
            return 0;
        }

        // Scales the hash from 0 to uint.MaxValue into a swing from -1 to 1. With baseValue 2500,
        // volatility 0.2 and swing 0.5, the price is 2500 * 1.1 = 2750.
        float swing = StableHash(name + ":" + day) / (float)uint.MaxValue * 2f - 1f;
        // The clamp at 0 keeps a volatility above 1 from giving a negative price.
        return Mathf.Max(0, Mathf.RoundToInt(marketData.baseValue * (1f + marketData.volatility * swing)));
    }

    private void BuildMarket()
    {
        // Runs once per instance; list edits made after that are not seen.
        if (marketDataByName != null)
        {
            return;
        }

        marketDataByName = new Dictionary<string, MarketData>();
        nameByMarketData = new Dictionary<MarketData, string>();
        // All lists share one key space, so an entry from a later list with the same name replaces
        // an earlier one.
        foreach (ScrapData scrapData in scrapTable.scrapList)
        {
            AddToMarket(scrapData.spriteName, scrapData.marketData);
        }
        foreach (PowerupData powerupData in scrapTable.powerupList)
        {
            AddToMarket(powerupData.powerupType.ToString(), powerupData.marketData);
        }
        foreach (ToothData toothData in scrapTable.toothList)
        {
            AddToMarket(toothData.toothType.ToString(), toothData.marketData);
        }
        foreach (EggData eggData in scrapTable.eggList)
        {
            AddToMarket(eggData.eggType, eggData.marketData);
        }
    }

    private void AddToMarket(string name, MarketData marketData)
    {
        // Nameless entries and ones without MarketData are left out, so GetValue prices them at 0.
        if (string.IsNullOrEmpty(name) || marketData == null)
        {
            return;
        }
        marketDataByName[name] = marketData;
        nameByMarketData[marketData] = name;
    }

    private static int Today()
    {
        // Counts whole local calendar days in DateTime ticks, so the day number changes at local
        // midnight.
        return (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay);
    }

    /// <summary>
    /// string.GetHashCode differs between runs. FNV-1a, then mixed so that names one character
    /// apart, like neighbouring days, land far apart.
    /// </summary>
    private static uint StableHash(string text)
    {
        // unchecked lets the multiplications wrap modulo 2^32 instead of throwing in a checked
        // build.
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in text)
            {
                hash = (hash ^ c) * 16777619;
            }
            hash ^= hash >> 16;
            hash *= 0x85ebca6b;
            hash ^= hash >> 13;
            hash *= 0xc2b2ae35;
            hash ^= hash >> 16;
            return hash;
        }
    }
}
