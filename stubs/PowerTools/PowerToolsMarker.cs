// Stand-in for the PowerTools plug-in's namespace: the game only imports it, so it holds no working type.
namespace PowerTools
{
    internal static class PowerToolsMarker
    {
    }
}
