// Stand-in for Unity's TextAnchor: where text or a layout's children sit in their rectangle.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleCenter = 4
    }
}
