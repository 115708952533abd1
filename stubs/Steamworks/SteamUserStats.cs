// Stand-in for Steamworks.NET's SteamUserStats: Steam is not initialised here, so every request fails (false, an
// invalid call handle) and every read answers nothing (0).
namespace Steamworks
{
    /// <summary>
    /// Each call fails at once with false, Invalid or zeroed output. Steamworks.NET's own methods
    /// throw when Steam is not initialised, so callers here never meet that exception.
    /// </summary>
    public static class SteamUserStats
    {
        public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser) { return SteamAPICall_t.Invalid; }
        public static bool RequestCurrentStats() { return false; }
        public static SteamAPICall_t RequestGlobalStats(int nHistoryDays) { return SteamAPICall_t.Invalid; }
        public static bool GetStat(string pchName, out int pData) { pData = 0; return false; }
        public static bool SetStat(string pchName, int nData) { return false; }
        public static bool SetStat(string pchName, float fData) { return false; }
        public static bool GetGlobalStat(string pchStatName, out long pData) { pData = 0L; return false; }
        public static bool ResetAllStats(bool bAchievementsToo) { return false; }
        public static bool StoreStats() { return false; }
        public static bool SetAchievement(string pchName) { return false; }

        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName) { return SteamAPICall_t.Invalid; }

        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            return SteamAPICall_t.Invalid;
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            return SteamAPICall_t.Invalid;
        }

        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            return SteamAPICall_t.Invalid;
        }

        /// <summary>
        /// pDetails is left as it was.
        /// </summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = new LeaderboardEntry_t();
            return false;
        }
    }
}
