/// <summary>
/// LeaderboardScreen wraps around from YourPlace (first) to FriendsPlaces (last before MaxOption).
/// </summary>
public enum PlaceOption
{
    YourPlace,
    TopPlaces,
    FriendsPlaces,
    MaxOption
}
