// Stand-in for Unity's RenderTexture: a texture a camera or Graphics.Blit draws into (nothing is drawn here).
namespace UnityEngine
{
    public partial class RenderTexture : Texture
    {
    }
}
