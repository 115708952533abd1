/*
 * Bridges gameplay events to the Steam platform and keeps a single instance alive across scene
 * loads. Leaderboard scores and save requests are queued, and Update works through each queue at
 * most once every two seconds, dequeuing an entry only after its handler returns true, so a failed
 * send is retried on a later interval. Dragon kills and achievements go to Steam stats directly,
 * and achievements are also stored locally through SavedGameManager outside the level editor.
 * OnRetrieveRanks turns parallel name, rank and score arrays into UseableRankInfo entries for the
 * LeaderboardScreen singleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.UI;
using LanteRia;
using static jPowerUpManager;

#pragma warning disable 649

//This class interfaces with the online systems.

public class ServicesInterface : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; any later copy destroys its own GameObject, so only the first
    /// survives scene changes.
    /// </summary>
    private static ServicesInterface m_Instance = null;
	public static ServicesInterface Instance{
		get{
			return m_Instance;
		}
	}

    /// <summary>
    /// Entries stay here until SetRankScore returns true for the entry at the front.
    /// </summary>
    Queue<RankScore> m_RankScoreQueue;  // a queue of the ranks and ids to send
    float m_ScoreUpdateTime;
    /// <summary>
    /// The timer only advances while the queue is non-empty, so three queued scores need at least
    /// about six seconds to drain.
    /// </summary>
    float m_ScoreUpdateInterval = 2; //steam criteria

    Queue<SaveDataRequestType> m_SaveDataRequestQueue;  // a queue of the save data requests to process
    float m_SaveUpdateTime;
    float m_SaveUpdateInterval = 2; //steam criteria

    //--------------------------------------- Baseline -----------------------------------------------------------------
    void Awake(){
        if(m_Instance == null){
            m_Instance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(gameObject);
        }
        // Used by UnlockAchievement to decide when every other achievement has been earned.
        numTotalAchievements = System.Enum.GetNames(typeof(Achievement)).Length;
    }

    void Update(){
        //------------------------------------------ SEND RANKS TO PLATFORM ------------------------
        if(m_RankScoreQueue != null && m_RankScoreQueue.Count > 0){
            m_ScoreUpdateTime += Time.deltaTime;
            if(m_ScoreUpdateTime >= m_ScoreUpdateInterval){
                m_ScoreUpdateTime = 0;
                // Peek rather than Dequeue, so a score whose send fails stays at the front and is
                // retried two seconds later.
                if(SetRankScore(m_RankScoreQueue.Peek().m_BoardID, m_RankScoreQueue.Peek().m_Score))
                    m_RankScoreQueue.Dequeue();
            }
        }
        //------------------------------------------ SEND SAVE DATA TO PLATFORM ------------------------
        if(m_SaveDataRequestQueue != null && m_SaveDataRequestQueue.Count > 0){
            m_SaveUpdateTime += Time.deltaTime;
            if(m_SaveUpdateTime >= m_SaveUpdateInterval){
                m_SaveUpdateTime = 0;
                // Only the two listed request types are handled; each is removed only when its
                // handler returns true.
                switch(m_SaveDataRequestQueue.Peek()){
                    case SaveDataRequestType.LoadVariables:
                        if(GetVariables())
                            m_SaveDataRequestQueue.Dequeue();
                        break;
                    case SaveDataRequestType.SaveVariables:
                        if(SetVariables())
                            m_SaveDataRequestQueue.Dequeue();
                        break;
                }
            }
        }
    }

    //-------------------------------------------------- Kill Tracking ---------------------------------
    public void KilledDragon(){
        // Each stat is read, incremented by one and written back, then StoreStats sends the
        // changes to Steam.
        if(SteamManager.UseSteam && SteamManager.Initialized){
            int totalDragonKills;
            Steamworks.SteamUserStats.GetStat("TotalDragonKills", out totalDragonKills);
            Steamworks.SteamUserStats.SetStat("TotalDragonKills", totalDragonKills + 1);

            long globalDragonKills;
            Steamworks.SteamUserStats.GetGlobalStat("GlobalDragonKills", out globalDragonKills);
            Steamworks.SteamUserStats.SetStat("GlobalDragonKills", globalDragonKills + 1);

            Steamworks.SteamUserStats.StoreStats();
        }
    }

    //--------------------------------------------------- Rank Scores ---------------------------------------------
    public void AddRankScores(long _singleRunWater, long _singleRunDragonKills, long _totalDragonKills){
        // Submits the three per-run values; Complete_RunTime is not submitted here.
        AddRankScore(LeaderBoard.SingleRun_Water, _singleRunWater);
        AddRankScore(LeaderBoard.SingleRun_DragonKills, _singleRunDragonKills);
        AddRankScore(LeaderBoard.Total_DragonKills, _totalDragonKills);
    }//AddRankScores

    public void AddRankScore(LeaderBoard _board, long _score){
        if(m_RankScoreQueue == null)
            m_RankScoreQueue = new Queue<RankScore>();
        // Scores are queued whenever Steam is in use, even before it is initialized, and Update
        // sends them later.
        if(SteamManager.UseSteam)
            m_RankScoreQueue.Enqueue(new RankScore(_score, _board));

        if(SteamManager.UseSteam && SteamManager.Initialized){
            // Count boards sort descending so higher is better; the run-time board sorts ascending
            // and displays its value as seconds.
            switch(_board){
                case LeaderBoard.SingleRun_Water:
                    Steamworks.SteamUserStats.FindOrCreateLeaderboard("Single Run Water", Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
                    break;
                case LeaderBoard.SingleRun_DragonKills:
                    Steamworks.SteamUserStats.FindOrCreateLeaderboard("Single Run Dragon Kills", Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
                    break;
                case LeaderBoard.Total_DragonKills:
                    Steamworks.SteamUserStats.FindOrCreateLeaderboard("Total Dragon Kills", Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
                    break;
                case LeaderBoard.Complete_RunTime:
                    Steamworks.SteamUserStats.FindOrCreateLeaderboard("Comlete Run Time", Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeSeconds);
                    break;
            }
        }
    }//AddRankScore
    bool SetRankScore(LeaderBoard _board, long _score){
        return(SteamManager.m_Stats.SetScore(_board, _score));
    }//SetRankScore

    /// <summary>
    /// With the defaults this asks for ranks 1 through 10; returns false when Steam is not in use
    /// or not initialized.
    /// </summary>
    public bool GetRangeOfRanks(LeaderBoard _board, uint _startRank=1, uint _range=10){
        if(SteamManager.UseSteam && SteamManager.Initialized){
            return(SteamManager.m_Stats.GetRangeOfRanks(_board, _startRank, _range));
        }
        return(false);
    }//GetRangeOfRanks

    public bool GetFriendsRanks(LeaderBoard _board){
        if(Instance != null && SteamManager.UseSteam && SteamManager.Initialized){
            return(SteamManager.m_Stats.GetFriendsRanks(_board));
        }
        return(false);
    }//GetFriendsRanks

    public void GetUsersRanks(LeaderBoard _board){
        if(Instance != null && SteamManager.UseSteam && SteamManager.Initialized){
            SteamManager.m_Stats.GetUsersRanks(_board);
        }
    }//GetUsersRanks

    /// <summary>
    /// The arrays are treated as parallel and indexed by the length of _ranks, so _names and
    /// _scores must be at least that long.
    /// </summary>
    public void OnRetrieveRanks(string[] _names, int[] _ranks, int[] _scores){
        LeaderboardScreen _screen = Singleton<LeaderboardScreen>.instance;
        if(_screen == null)
            return;

        // A null array tells the screen that no ranks were found, rather than leaving it waiting.
        if(_names == null || _ranks == null || _scores == null){
            _screen.RanksFound(null);
            return;
        }

        List<UseableRankInfo> _ranksList = new List<UseableRankInfo>();
        for(int i=0; i<_ranks.Length; i++){
            UseableRankInfo _newRank = new UseableRankInfo();
            _newRank.userName = _names[i];
            _newRank.rank = (uint)_ranks[i];
            _newRank.score = _scores[i];
            _ranksList.Add(_newRank);
        }
        
        _screen.RanksFound(_ranksList.ToArray());
    }

    //--------------------------------------------------- Achievements ---------------------------------------------
    public void DragonKillAchievement(jPowerUpManager.DragonToothType _toothType, float delay = 0){
        // Kill stats are updated before the achievement is chosen, for every tooth type.
        KilledDragon();

        // Maps a tooth type to an Achievement by its integer value, for example WORLD_2_3 gives 7
        // and WORLD_6_1 gives 29; an unlisted type leaves 0.
        int achievement = 0;
        switch(_toothType){
            case DragonToothType.WORLD_1_1:
                achievement = 1;
                break;
            case DragonToothType.WORLD_1_2:
                achievement = 2;
                break;
            case DragonToothType.WORLD_1_3:
                achievement = 3;
                break;
            case DragonToothType.WORLD_1_4:
                achievement = 4;
                break;
            case DragonToothType.WORLD_2_1:
                achievement = 5;
                break;
            case DragonToothType.WORLD_2_2:
                achievement = 6;
                break;
            case DragonToothType.WORLD_2_3:
                achievement = 7;
                break;
            case DragonToothType.WORLD_2_4:
                achievement = 8;
                break;
            case DragonToothType.WORLD_3_1:
                achievement = 9;
                break;
            case DragonToothType.WORLD_4_1:
                achievement = 10;
                break;
            case DragonToothType.WORLD_4_2:
                achievement = 11;
                break;
            case DragonToothType.WORLD_4_3:
                achievement = 12;
                break;
            case DragonToothType.WORLD_4_4:
                achievement = 13;
                break;
            case DragonToothType.WORLD_5_1:
                achievement = 14;
                break;
            case DragonToothType.MOON:
                achievement = 15;
                break;
            case DragonToothType.FABERGE:
                achievement = 16;
                break;
            case DragonToothType.WORLD_6_1:
                achievement = 29;
                break;
        }
        UnlockAchievement((Achievement)achievement, delay);
    }//DragonKillAchievement

    public void UnlockAchievement(Achievement achievement, float delay = 0){
        // A positive delay defers the whole unlock to a coroutine, which calls back here with zero
        // delay.
        if(delay > 0){
            StartCoroutine(AchievementAfterDelay(achievement, delay));
            return;
        }

        List<Achievement> currentAchievements = null;
        // In the level editor the local list stays null, which also skips the ALL_TROPHIES check
        // further down.
        if(LoadingManager.CurrentGameState != GameState.LevelEditor){
            //Local storage
            currentAchievements = Singleton<SavedGameManager>.instance.GetAchievements();
            if(!currentAchievements.Contains(achievement)){
                currentAchievements.Add(achievement);
                Singleton<SavedGameManager>.instance.StoreAchievements(currentAchievements);
            }
        }//!= GameState.LevelEditor

        //Platform storage
        if(SteamManager.Initialized){
            SteamManager.m_Stats.SetAchievement(achievement.ToString());
            if(LoadingManager.CurrentGameState != GameState.LevelEditor){
                // ALL_TROPHIES is granted once the stored count reaches one less than the enum
                // size; with 30 enum names, 29 stored achievements are needed.
                if(currentAchievements != null && !currentAchievements.Contains(Achievement.ALL_TROPHIES) && currentAchievements.Count >= numTotalAchievements-1){
                    SteamManager.m_Stats.SetAchievement(Achievement.ALL_TROPHIES.ToString());
                }
            }
        }
    }//UnlockAchievement

    IEnumerator AchievementAfterDelay(Achievement achievement, float delay){
        float timer = 0;
        // Counts scaled game time starting after the first frame, so the unlock waits at least one
        // frame and does not progress while Time.timeScale is zero.
        while(timer < delay){
            yield return null;
            timer += Time.deltaTime;
        }
        UnlockAchievement(achievement, 0);
    }//AchievementAfterDelay

    int numTotalAchievements;

    //-------------------------------------------------------- Save ---------------------------------------------
    public void AddSaveDataRequest(SaveDataRequestType _type){
        // The queue is created on first use.
        if(m_SaveDataRequestQueue == null)
            m_SaveDataRequestQueue = new Queue<SaveDataRequestType>();
        m_SaveDataRequestQueue.Enqueue(_type);
    }

    bool GetVariables(){
        return(true);
    }

    bool SetVariables(){
        return(true);
    }

    bool GetData(){
        return(true);
    }

    bool SetData(){
        return(true);
    }
}//ServicesInterface
