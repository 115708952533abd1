// Stand-in for Unity's TrailRenderer: keeps its trail time, widths and colours. Draws nothing.
namespace UnityEngine
{
    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
    }
}
