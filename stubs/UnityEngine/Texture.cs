// Stand-in for Unity's Texture: an image. Holds no pixels.
namespace UnityEngine
{
    public partial class Texture : Object
    {
    }
}
