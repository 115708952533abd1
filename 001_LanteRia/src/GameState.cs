/// <summary>
/// Kept in LoadingManager.CurrentGameState. The main loader and its worlds are all Running.
/// </summary>
public enum GameState
{
    MainMenu,
    Running,
    Credits,
    LevelEditor
}
