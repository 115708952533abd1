// Stand-in for Unity's TransparencySortMode: how a camera orders transparent objects (kept, not used).
namespace UnityEngine
{
    public enum TransparencySortMode
    {
        Default = 0,
        Orthographic = 2
    }
}
