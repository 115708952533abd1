using UnityEngine;
using LanteRia;

/// <summary>
/// Callers null-check the instance, so play goes on without one in the scene.
/// </summary>
public class DebugControlManager : Singleton<DebugControlManager>
{
    public static bool startedInMainLoader = false; // set by LoadingManager

    [Header("Player")]
    public bool godModeOn = false;
    public bool ignoreSkydiveDragons = false;

    [Header("Special Case Dragons")]
    public bool debugTestFabergeDragon = false;
    public bool debugTestMoonDragon = false;

    [Header("Trailer")]
    public bool trailerModeOn = false;
    public int trailerModeSFXWorld = 0; // 1-based world whose combo notes it plays; 0 plays the shadow combo notes

    void Start()
    {
        if (trailerModeOn && jMusic.m_instance != null)
        {
            jMusic.m_instance.ToggleTrailerMode(true, trailerModeSFXWorld);
        }
    }
}
