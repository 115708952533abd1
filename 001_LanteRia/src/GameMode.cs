/// <summary>
/// The options menus cast their row index to it and saves store the int: Normal and AssistMode are
/// the base rows, HardMode and PowerupsLocked the rows added once hard mode is unlocked.
/// </summary>
public enum GameMode
{
    Normal = 0,
    AssistMode = 1,
    HardMode = 2,
    PowerupsLocked = 3
}
