// Stand-in for Unity's Rendering.BlendMode: the blend factors a shader's blend properties take.
namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }
}
