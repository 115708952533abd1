/// <summary>
/// How much the player is kept from colliding with things: None blocks nothing.
/// </summary>
public enum BlockCollisionsType
{
    None,
    BlockAll,
    BlockAllButScraps
}
