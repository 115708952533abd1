// Stand-in for Unity's Texture2D: a texture. Holds no pixels.
namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
        public Texture2D() { }

        public Texture2D(int width, int height) { }
    }
}
