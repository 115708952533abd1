// Stand-in for Unity's LineRenderer: keeps its start and end colours. Draws nothing.
namespace UnityEngine
{
    public partial class LineRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }
}
