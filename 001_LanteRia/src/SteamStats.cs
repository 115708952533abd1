/*
 * Wraps Steamworks user stats. Init creates one CallResult per async call and requests the user's
 * stats, and that handler resets all stats when the stored version stat differs, then re-requests.
 * Leaderboard work takes two steps. A public call stores its parameters in fields and asks Steam
 * to find the board by name. The find handler then either uploads m_ScoreToUpload or downloads
 * entries by m_LeaderboardType, and the download handler passes names, ranks and scores to
 * ServicesInterface. Every public method except SetAchievement does nothing, or returns false,
 * when SteamManager is not initialized.
 */
using UnityEngine;
using Steamworks;

/// <summary>
/// Steam stats, achievements and leaderboards; uploads and downloads use separate find-leaderboard
/// callbacks, and downloads follow the last download request's settings.
/// </summary>
public class SteamStats
{
    /// <summary>
    /// Holds the result of the last RequestCurrentStats call; SetAchievement asks again while it is
    /// false.
    /// </summary>
    bool m_RequestStatsSuccess;

    /// <summary>
    /// A single slot read when the find result arrives. A second SetScore before then overwrites
    /// it, and the later value is what gets uploaded.
    /// </summary>
    int m_ScoreToUpload;
    SteamLeaderboard_t m_SteamLeaderboard;

    CallResult<LeaderboardFindResult_t> OnLeaderboardFindResultCallResult;
    /// <summary>
    /// A second CallResult of the same result type, so finds for uploads reach
    /// OnUploadLeaderboardFindResult and finds for downloads reach OnLeaderboardFindResult.
    /// </summary>
    CallResult<LeaderboardFindResult_t> OnUploadLeaderboardFindResultCallResult;
    CallResult<LeaderboardScoresDownloaded_t> OnLeaderboardScoresDownloadedCallResult;
    CallResult<LeaderboardScoreUploaded_t> OnLeaderboardScoreUploadedCallResult;
    CallResult<GlobalStatsReceived_t> OnGlobalStatsReceivedCallResult;
    CallResult<UserStatsReceived_t> OnUserStatsReceivedCallResult;
    CallResult<UserStatsStored_t> OnUserStatsStoredCallResult;

    /// <summary>
    /// These are read when the find completes, not when it is requested, so they hold whatever the
    /// most recent request set.
    /// </summary>
    PlaceOption m_LeaderboardType = PlaceOption.TopPlaces;
    int m_LeaderboardStartPosition = 1;
    int m_LeaderboardEndPosition = 10;

    /// <summary>
    /// The CallResult fields are created only here, so Init must run with Steam initialized before
    /// SetScore or any rank request uses them.
    /// </summary>
    public void Init()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        OnLeaderboardFindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
        OnUploadLeaderboardFindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnUploadLeaderboardFindResult);
        OnLeaderboardScoresDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
        OnLeaderboardScoreUploadedCallResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
        OnGlobalStatsReceivedCallResult = CallResult<GlobalStatsReceived_t>.Create(OnGlobalStatsReceived);
        OnUserStatsReceivedCallResult = CallResult<UserStatsReceived_t>.Create(OnUserStatsReceived);
        OnUserStatsStoredCallResult = CallResult<UserStatsStored_t>.Create(OnUserStatsStored);

        OnUserStatsReceivedCallResult.Set(SteamUserStats.RequestUserStats(SteamManager.steamID));
    }

    void OnUserStatsReceived(UserStatsReceived_t param, bool failure)
    {
        if (failure || param.m_eResult != EResult.k_EResultOK)
            return;

        int num = 0;
        SteamUserStats.GetStat("TotalDragonKills", out num);

        int statusVersion = -1;
        SteamUserStats.GetStat("STATS_VERSION", out statusVersion);
        // Any stored value other than 104 resets all stats (the false argument keeps
        // achievements), writes 104 and stores. It then calls RequestStats to reload the reset
        // values.
        if (statusVersion != 104)
        {
            SteamUserStats.ResetAllStats(false);
            SteamUserStats.SetStat("STATS_VERSION", 104);
            SteamUserStats.StoreStats();
            RequestStats();
        }

        long num2 = 0L;
        SteamUserStats.GetGlobalStat("GlobalDragonKills", out num2);
    }

    void OnUserStatsStored(UserStatsStored_t param, bool failure)
    {
    }

    void OnGlobalStatsReceived(GlobalStatsReceived_t param, bool failure)
    {
        long value = 0L;
        SteamUserStats.GetGlobalStat("GlobalDragonKills", out value);
    }

    /// <summary>
    /// The failure flag is not checked, and entry details are skipped by passing null and 0. Names
    /// come from SteamFriends and go, with the ranks and scores, as three parallel arrays of
    /// m_cEntryCount items.
    /// </summary>
    void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t param, bool failure)
    {
        string[] playerNames = new string[param.m_cEntryCount];
        int[] ranks = new int[param.m_cEntryCount];
        int[] scores = new int[param.m_cEntryCount];
        for (int i = 0; i < param.m_cEntryCount; ++i)
        {
            LeaderboardEntry_t leaderboardEntry;
            SteamUserStats.GetDownloadedLeaderboardEntry(param.m_hSteamLeaderboardEntries, i, out leaderboardEntry, null, 0);

            playerNames[i] = SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser);
            ranks[i] = leaderboardEntry.m_nGlobalRank;
            scores[i] = leaderboardEntry.m_nScore;
        }

        ServicesInterface.Instance.OnRetrieveRanks(playerNames, ranks, scores);
    }

    void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t param, bool failure)
    {
    }

    void OnUploadLeaderboardFindResult(LeaderboardFindResult_t param, bool failure)
    {
        // KeepBest makes Steam keep whichever score the leaderboard's sort order ranks better, so
        // a worse run does not replace a better stored one.
        SteamAPICall_t hSteamAPICall = SteamUserStats.UploadLeaderboardScore(param.m_hSteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, m_ScoreToUpload, null, 0);
        OnLeaderboardScoreUploadedCallResult.Set(hSteamAPICall);
    }

    void OnLeaderboardFindResult(LeaderboardFindResult_t param, bool failure)
    {
        // The handle is kept in m_SteamLeaderboard, then the request type picks the range.
        m_SteamLeaderboard = param.m_hSteamLeaderboard;

        switch (m_LeaderboardType)
        {
            //offset for your place should always be -4 because you don't get an offset from the repeat
            case PlaceOption.YourPlace:
                // Around the user, -4 to 5 asks for up to 10 entries: four above the user, the
                // user, and five below.
                SteamAPICall_t hSteamAPICall1 = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, -4, 5);
                OnLeaderboardScoresDownloadedCallResult.Set(hSteamAPICall1);
                break;
            case PlaceOption.TopPlaces:
                SteamAPICall_t hSteamAPICall2 = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, m_LeaderboardStartPosition, m_LeaderboardEndPosition);
                OnLeaderboardScoresDownloadedCallResult.Set(hSteamAPICall2);
                break;
            case PlaceOption.FriendsPlaces:
                SteamAPICall_t hSteamAPICall3 = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, m_LeaderboardStartPosition, m_LeaderboardEndPosition);
                OnLeaderboardScoresDownloadedCallResult.Set(hSteamAPICall3);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns true once the find is requested, not once the score is uploaded. The cast to int
    /// keeps only the low 32 bits, so values beyond int.MaxValue wrap.
    /// </summary>
    public bool SetScore(LeaderBoard _board, long _score)
    {
        if (!SteamManager.Initialized)
            return false;

        m_ScoreToUpload = (int)_score;

        SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(GetLeaderboardName(_board));
        OnUploadLeaderboardFindResultCallResult.Set(hSteamAPICall);
        return true;
    }

    /// <summary>
    /// The four strings must match the leaderboard names set up on Steam, because FindLeaderboard
    /// looks boards up by name.
    /// </summary>
    string GetLeaderboardName(LeaderBoard _board)
    {
        switch (_board)
        {
            case LeaderBoard.SingleRun_Water:
                return "Single Run Water";
            case LeaderBoard.SingleRun_DragonKills:
                return "Single Run Dragon Kills";
            case LeaderBoard.Total_DragonKills:
                return "Total Dragon Kills";
            case LeaderBoard.Complete_RunTime:
                return "Complete Run Time";
            default:
                return string.Empty;
        }
    }

    public bool GetRangeOfRanks(LeaderBoard _board, uint _startRank = 1, uint _range = 10)
    {
        if(!SteamManager.Initialized)
            return false;

        m_LeaderboardStartPosition = (int)_startRank;
        // The end rank is start plus range minus one: start 11 with range 10 requests ranks 11
        // to 20.
        m_LeaderboardEndPosition = (int)(_startRank + _range - 1);
        // Results arrive later through OnRetrieveRanks, not through this method's return value.
        m_LeaderboardType = PlaceOption.TopPlaces;
        SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(GetLeaderboardName(_board));
        OnLeaderboardFindResultCallResult.Set(hSteamAPICall);
        return true;
    }

    public bool GetUsersRanks(LeaderBoard _board)
    {
        if (!SteamManager.Initialized)
            return false;

        m_LeaderboardType = PlaceOption.YourPlace;
        SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(GetLeaderboardName(_board));
        OnLeaderboardFindResultCallResult.Set(hSteamAPICall);
        return true;
    }

    public bool GetFriendsRanks(LeaderBoard _board)
    {
        if(!SteamManager.Initialized)
            return false;

        // Only the type changes here; the start and end positions left by the last GetRangeOfRanks
        // call are passed along unchanged.
        m_LeaderboardType = PlaceOption.FriendsPlaces;
        SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(GetLeaderboardName(_board));
        OnLeaderboardFindResultCallResult.Set(hSteamAPICall);
        return true;
    }

    public void RequestStats()
    {
        if(SteamManager.Initialized)
        {
            // RequestCurrentStats returns at once; its bool says only whether the request was
            // sent.
            m_RequestStatsSuccess = SteamUserStats.RequestCurrentStats();
            if (!m_RequestStatsSuccess)
            {
                Debug.Log("SteamUserStats.RequestCurrentStats failed");
            }

            // Passing 0 asks for global totals with no day-by-day history; the reply goes to
            // OnGlobalStatsReceived.
            SteamAPICall_t handle = SteamUserStats.RequestGlobalStats(0);
            OnGlobalStatsReceivedCallResult.Set(handle, null);
        }
    }

    /// <summary>
    /// A fresh stats request is started if the last one failed, but not waited for. The achievement
    /// is set and stored straight away either way.
    /// </summary>
    public void SetAchievement(string _achName)
    {
        if (!m_RequestStatsSuccess)
        {
            RequestStats();    
        }

        SteamUserStats.SetAchievement(_achName);
        SteamUserStats.StoreStats();
    }
}
