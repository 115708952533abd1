// Stand-in for the Steamworks.NET SteamManager component as this game uses it (UseSteam, Initialized, steamID,
// m_Stats). Steam is a sign-in service that is not run here: it answers not initialised, so m_Stats is never
// made and the game keeps its non-Steam paths. The game project compiles it: m_Stats is the game's SteamStats.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
    public static bool UseSteam
    {
        get { return false; }
    }

    public static bool Initialized
    {
        get { return false; }
    }

    public static CSteamID steamID;

    public static SteamStats m_Stats;
}
