public enum BlockCollisionsType
{
    None,
    BlockAll,
    BlockAllButScraps
}
