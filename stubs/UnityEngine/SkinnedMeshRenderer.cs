// Stand-in for Unity's SkinnedMeshRenderer: a renderer of a skinned mesh. Draws nothing.
namespace UnityEngine
{
    public partial class SkinnedMeshRenderer : Renderer
    {
    }
}
