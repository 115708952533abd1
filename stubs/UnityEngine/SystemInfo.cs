// Stand-in for Unity's SystemInfo: what this machine supports. The image effects' stand-ins run anywhere.
namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static bool supportsImageEffects { get { return true; } }
    }
}
