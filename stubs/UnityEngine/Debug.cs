// Stand-in for Unity's Debug: logs go to the console (messages to stdout, warnings and errors to stderr); drawing keeps nothing.
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + Text(message)); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + Text(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
