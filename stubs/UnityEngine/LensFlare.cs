// Stand-in for Unity's LensFlare: keeps its brightness. Draws nothing.
namespace UnityEngine
{
    public partial class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }
}
