// Stand-in for Unity's Graphics (the image effects' part): Blit, which in Unity copies one texture into another
// through a material, does nothing here.
namespace UnityEngine
{
    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}
