// Stand-in for Unity's ParticleSystemRenderer: the renderer of a particle system. Draws nothing.
namespace UnityEngine
{
    public partial class ParticleSystemRenderer : Renderer
    {
    }
}
