// Stand-in for the Steamworks.NET handle and result structs the game uses. Steam is not run here, so none of them
// is ever filled in by a call.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    /// <summary>
    /// Holds no value here, whereas Steamworks.NET wraps a 64-bit call handle whose Invalid is 0.
    /// </summary>
    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t();
    }

    public struct SteamLeaderboard_t
    {
    }

    public struct SteamLeaderboardEntries_t
    {
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    /// <summary>
    /// Empty here. In Steamworks.NET it carries the upload's outcome, such as success and score.
    /// </summary>
    public struct LeaderboardScoreUploaded_t
    {
    }

    public struct UserStatsReceived_t
    {
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
    }

    public struct GlobalStatsReceived_t
    {
    }

    public enum EResult
    {
        k_EResultOK = 1,
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2,
    }

    public enum ELeaderboardSortMethod
    {
        k_ELeaderboardSortMethodNone = 0,
        k_ELeaderboardSortMethodAscending = 1,
        k_ELeaderboardSortMethodDescending = 2,
    }

    public enum ELeaderboardDisplayType
    {
        k_ELeaderboardDisplayTypeNone = 0,
        k_ELeaderboardDisplayTypeNumeric = 1,
        k_ELeaderboardDisplayTypeTimeSeconds = 2,
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodNone = 0,
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
    }
}
