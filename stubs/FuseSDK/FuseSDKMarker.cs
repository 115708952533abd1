// Stand-in for the FuseSDK ad plug-in's namespace: the game only imports it, so it holds no working type.
namespace FuseSDK
{
    internal static class FuseSDKMarker
    {
    }
}
