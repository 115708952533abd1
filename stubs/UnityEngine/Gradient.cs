// Stand-in for Unity's Gradient: keeps its colour keys (white to white when new).
namespace UnityEngine
{
    public partial class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
    }
}
