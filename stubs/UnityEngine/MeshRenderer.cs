// Stand-in for Unity's MeshRenderer: the renderer of the MeshFilter's mesh. Draws nothing.
namespace UnityEngine
{
    public partial class MeshRenderer : Renderer
    {
    }
}
