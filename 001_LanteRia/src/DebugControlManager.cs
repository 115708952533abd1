using UnityEngine;
using LanteRia;

/// <summary>
/// Debug switches, all off by default. Callers null-check the instance, so play goes on without
/// one in the scene.
/// </summary>
public class DebugControlManager : Singleton<DebugControlManager>
{
    /// <summary>
    /// Set by LoadingManager when the game was started straight in the main loader.
    /// </summary>
    public static bool startedInMainLoader = false;

    [Header("Player")]
    public bool godModeOn = false;
    public bool ignoreSkydiveDragons = false;

    [Header("Special Case Dragons")]
    public bool debugTestFabergeDragon = false;
    public bool debugTestMoonDragon = false;

    [Header("Trailer")]
    public bool trailerModeOn = false;
    /// <summary>
    /// 1-based world whose combo notes trailer mode plays; 0 plays the shadow combo notes.
    /// </summary>
    public int trailerModeSFXWorld = 0;

    void Start()
    {
        if (trailerModeOn && jMusic.m_instance != null)
        {
            jMusic.m_instance.ToggleTrailerMode(true, trailerModeSFXWorld);
        }
    }
}
