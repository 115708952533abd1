// Stand-in for Unity's SpriteMask: keeps the sprite that shapes it. Masks nothing.
namespace UnityEngine
{
    public partial class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
