/// <summary>
/// Pairs a long score with the leaderboard it is for, both set once by the constructor.
/// </summary>
public class RankScore
{
    public LeaderBoard m_BoardID;
    public long m_Score;

    public RankScore(long _score, LeaderBoard _board)
    {
        m_Score = _score;
        m_BoardID = _board;
    }
}
