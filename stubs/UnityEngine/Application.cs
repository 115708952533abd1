// Stand-in for Unity's Application: the old level calls go to SceneManager; Quit is recorded for the host to read.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Application
    {
        private static bool s_QuitRequested;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            HostLoop.Resetting += () => s_QuitRequested = false;
        }

        // Host API: true once the game asked to quit.
        public static bool HostQuitRequested { get { return s_QuitRequested; } }

        public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }

        public static void LoadLevel(string name)
        {
            SceneManager.LoadScene(name);
        }

        public static void OpenURL(string url)
        {
            System.Console.WriteLine("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            s_QuitRequested = true;
        }
    }
}
