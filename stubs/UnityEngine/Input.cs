// Stand-in for Unity's Input: keys, mouse buttons (KeyCode.Mouse0 + button), axes and the mouse position, all set by
// the host. A press is down and held for one frame and up the next; frames end on HostLoop.FrameEnded.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(),
            s_Up = new HashSet<KeyCode>(), s_Pressed = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static string[] s_Joysticks = new string[0];

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            HostLoop.FrameEnded += EndFrame;
            HostLoop.Resetting += () =>
            {
                s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Pressed.Clear(); s_Axes.Clear();
                mousePosition = Vector3.zero;
                s_Joysticks = new string[0];
            };
        }

        private static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode key in s_Pressed)
                HostHoldKey(key, false);
            s_Pressed.Clear();
        }

        // Host API.
        public static void HostPressKey(KeyCode key)
        {
            HostHoldKey(key, true);
            s_Pressed.Add(key);
        }

        public static void HostHoldKey(KeyCode key, bool held)
        {
            if (held ? s_Held.Add(key) : s_Held.Remove(key))
                (held ? s_Down : s_Up).Add(key);
        }

        public static void HostSetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        public static void HostSetMouse(Vector3 position)
        {
            mousePosition = position;
        }

        // The names of the connected pads (none unless the host plugs some in).
        public static void HostSetJoystickNames(params string[] names)
        {
            s_Joysticks = names;
        }

        // The game reads these. This machine has no accelerometer.
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static Vector3 mousePosition { get; private set; }

        public static float GetAxis(string axisName)
        {
            float value;
            return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static string[] GetJoystickNames()
        {
            return (string[])s_Joysticks.Clone();
        }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
    }
}
