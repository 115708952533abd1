// Stand-in for Steamworks.NET's SteamFriends: Steam is not initialised here, so no friend has a known name.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return string.Empty;
        }
    }
}
