/*
 * Holds rank and score fields for four leaderboards (water, kills, total kills, win time), hidden
 * from the Inspector. They sit behind a static Instance that the first copy to run Awake claims.
 */
using UnityEngine;

//A class for deferring Play Station Network logic in non-Vita platforms

public class PSNMain : MonoBehaviour
{
    // ranks
    [HideInInspector]
    public uint currentRankWater;
    [HideInInspector]
    public uint currentRankKills;
    [HideInInspector]
    public uint currentRankTotalKills;
    [HideInInspector]
    public uint currentRankWinTime;

    // scores
    [HideInInspector]
    public long currentScoreWater;
    [HideInInspector]
    public long currentScoreKills;
    [HideInInspector]
    public long currentScoreTotalKills;
    [HideInInspector]
    public long currentScoreWinTime;

    #region Singleton
    private static PSNMain m_Instance = null;
	public static PSNMain Instance
    {
        get
        {
            return m_Instance;
        }
    }
    /// <summary>
    /// A later copy destroys its whole GameObject, so Instance keeps the first one. Instance stays
    /// null until some copy's Awake has run.
    /// </summary>
    void Awake()
    {
        if (m_Instance == null)
            m_Instance = this;
        else
            Destroy(gameObject);
    }
    #endregion
}
