// Stand-in for Unity's Screen: the window's size in pixels, 1920x1080.
namespace UnityEngine
{
    public static partial class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }
}
