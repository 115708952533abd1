// Stand-in for Unity's Screen: the window's size in pixels, 1920x1080 unless the host sets another.
namespace UnityEngine
{
    public static partial class Screen
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            HostLoop.Resetting += () => HostSetSize(1920, 1080);
        }

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        // Host API.
        public static void HostSetSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
