// Stand-in for Unity's Texture: an image's size and settings. Holds no pixels.
namespace UnityEngine
{
    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
}
