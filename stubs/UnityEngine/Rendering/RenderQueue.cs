// Stand-in for Unity's Rendering.RenderQueue: the standard render queue numbers.
namespace UnityEngine.Rendering
{
    public enum RenderQueue
    {
        AlphaTest = 2450,
        Transparent = 3000
    }
}
