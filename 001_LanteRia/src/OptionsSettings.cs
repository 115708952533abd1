/*
 * Keeps the game's option values in static fields, resets them with SetDefaults and copies them to
 * and from SavedGameManager's stored options.
 */
using LanteRia;
using UnityEngine;

public static class OptionsSettings
{
    #region CONSTANTS
    public const string MUSIC_STYLE = "Music Style";
    public const string MUSIC_VOL = "Music Vol";
    public const string SFX_VOL = "SFX Vol";
    public const string HUD_STYLE = "HUD Style";

    #endregion

    #region VOLUMES
    /// <summary>
    /// Volumes start at 1 until LoadOptions or SetDefaults assigns them.
    /// </summary>
    public static float musicVol = 1;
    public static float sfxVol = 1;    

    #endregion

    #region STYLES    
    /// <summary>
    /// Until assigned, these enum fields hold their zero value.
    /// </summary>
    public static MusicStyle musicStyle;    
    public static HUDStyle hudStyle;
    public static GameMode gameMode;

    #endregion

    #region METHODS
    public static void SetDefaults()
    {
        musicStyle = MusicStyle.Random;
        musicVol = 1.0f;
        sfxVol = 1.0f;
        hudStyle = HUDStyle.Regular;
        gameMode = GameMode.Normal;

        // Saves the reset values at once, so a later LoadOptions returns the defaults rather than
        // older stored values.
        StoreOptions();
    }

    public static void StoreOptions()
    {
        // Enums are stored as ints, so reordering enum members changes what saved numbers mean.
        Singleton<SavedGameManager>.instance.StoreMusicStyleOption((int)musicStyle);        
        Singleton<SavedGameManager>.instance.StoreMusicVolOption(musicVol);
        Singleton<SavedGameManager>.instance.StoreSFXVolOption(sfxVol);
        Singleton<SavedGameManager>.instance.StoreHUDStyleOption((int)hudStyle);
        Singleton<SavedGameManager>.instance.StoreGameModeOption((int)gameMode);
    }

    public static void LoadOptions()
    {
        // Stored ints are cast back unchecked, so an out-of-range number gives an unnamed enum
        // value.
        musicStyle = (MusicStyle)Singleton<SavedGameManager>.instance.GetMusicStyleOption();
        musicVol = Singleton<SavedGameManager>.instance.GetMusicVolOption();
        sfxVol = Singleton<SavedGameManager>.instance.GetSFXVolOption();
        hudStyle = (HUDStyle)Singleton<SavedGameManager>.instance.GetHUDStyleOption();
        gameMode = (GameMode)Singleton<SavedGameManager>.instance.GetGameModeOption();        
    }
    #endregion
}
