/// <summary>
/// The options menus cast their row index to it and saves store the int: Regular is the default
/// row 0.
/// </summary>
public enum HUDStyle
{
    Regular = 0,
    Pro = 1,
    Photo = 2
}
