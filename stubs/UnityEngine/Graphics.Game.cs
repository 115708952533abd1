// Stand-in for Unity's Graphics (the image effects' part): Blit copies one texture into another through a material;
// nothing is drawn here.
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
