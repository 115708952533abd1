// Stand-in for Unity's Input: keys and mouse buttons (KeyCode.Mouse0 + button) pressed by the host; a press is down and
// held for one frame and up the next; frames end on HostLoop.FrameEnded. No axis, mouse or pad is connected.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(),
            s_Up = new HashSet<KeyCode>(), s_Pressed = new HashSet<KeyCode>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            HostLoop.FrameEnded += EndFrame;
            HostLoop.Resetting += () =>
            {
                s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Pressed.Clear();
            };
        }

        private static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode key in s_Pressed)
                Hold(key, false);
            s_Pressed.Clear();
        }

        // Host API.
        public static void HostPressKey(KeyCode key)
        {
            Hold(key, true);
            s_Pressed.Add(key);
        }

        private static void Hold(KeyCode key, bool held)
        {
            if (held ? s_Held.Add(key) : s_Held.Remove(key))
                (held ? s_Down : s_Up).Add(key);
        }

        // The game reads these. This machine has no accelerometer, mouse, axis or pad.
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static float GetAxis(string axisName) { return 0f; }
        public static string[] GetJoystickNames() { return new string[0]; }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
    }
}
