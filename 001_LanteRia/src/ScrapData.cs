using System;

/// <summary>
/// IGNORE leaves it off the shelves, the lobby and the scrap count. The scrap goes on shelf page
/// appraiserPage + 1 (-1 is the first page), ordered by rarity.
/// </summary>
[Serializable]
public class ScrapData
{
    public string spriteName;
    public string displayName;
    public bool IGNORE;
    public int appraiserPage = -1;
    public int rarity;
    public int numForLobby = 1; // how many must be collected before the scrap shows in the lobby
    public SoundSettings.SFX sfxSelect = new SoundSettings.SFX(null);
    public MarketData marketData = new MarketData();
}
