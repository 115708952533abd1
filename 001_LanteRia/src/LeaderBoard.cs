/// <summary>
/// LeaderboardScreen wraps around from SingleRun_Water (first) to Complete_RunTime (last before
/// MaxBoards).
/// </summary>
public enum LeaderBoard
{
    SingleRun_Water,
    SingleRun_DragonKills,
    Total_DragonKills,
    Complete_RunTime,
    MaxBoards
}
