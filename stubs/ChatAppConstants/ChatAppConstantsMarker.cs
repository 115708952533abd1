// Stand-in for the ChatAppConstants namespace of the ad plug-in: the game only imports it, so it holds no working type.
namespace ChatAppConstants
{
    internal static class ChatAppConstantsMarker
    {
    }
}
