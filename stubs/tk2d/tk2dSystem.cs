// Stand-in for tk2d's system settings: the sprite platform (asset resolution) in use.
public static class tk2dSystem
{
    public static string CurrentPlatform { get; set; } = "";
}
