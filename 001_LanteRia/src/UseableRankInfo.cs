/// <summary>
/// One leaderboard row: the user's name, an unsigned rank and an int score.
/// </summary>
public class UseableRankInfo
{
    public string userName;
    public uint rank;
    public int score;
}
