/// <summary>
/// How far along the player is, rated by SavedGameManager.DeterminePlayerNoob from the world 1 and
/// world 2 tooth power-ups.
/// </summary>
public enum NoobTier
{
    NotNoob,
    Noob,
    MesoNoob
}
