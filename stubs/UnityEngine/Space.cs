// Stand-in for Unity's Space: world or the transform's own axes.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
