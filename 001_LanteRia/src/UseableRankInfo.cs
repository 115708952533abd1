/// <summary>
/// One row of a board as LeaderboardScreen shows it.
/// </summary>
public class UseableRankInfo
{
    public string userName;
    public uint rank;
    public int score;
}
