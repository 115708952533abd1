/// <summary>
/// Where the game is, set by LoadingManager as it loads scenes. LevelEditor is for the level
/// editor, which runs without the loads.
/// </summary>
public enum GameState
{
    MainMenu,
    Running,
    Credits,
    LevelEditor
}
