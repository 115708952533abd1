// Stand-in for the Pathfinding plug-in's namespace: the game only imports it, so it holds no working type.
namespace Pathfinding
{
    internal static class PathfindingMarker
    {
    }
}
