/// <summary>
/// How RunBG scrolls: None stops it, Running, HeadSeq and Crashing set their speeds, Still keeps
/// the speed it has.
/// </summary>
public enum RunBGScrollState
{
    None,
    Still,
    Running,
    HeadSeq,
    Crashing
}
