// Stand-in for Unity's Cursor: keeps whether the mouse cursor is shown.
namespace UnityEngine
{
    public static partial class Cursor
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            HostLoop.Resetting += () => visible = true;
        }

        public static bool visible { get; set; } = true;
    }
}
