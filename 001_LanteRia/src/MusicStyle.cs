/// <summary>
/// The options menus cast their row index to it and saves store the int: Random is the default
/// row 0.
/// </summary>
public enum MusicStyle
{
    Random = 0,
    FullBand = 1,
    Chiptune = 2
}
