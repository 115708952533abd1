// Stand-in for tk2d's tile-map namespace, which the game only imports.
namespace tk2dRuntime.TileMap
{
    internal static class TileMapNamespace
    {
    }
}
