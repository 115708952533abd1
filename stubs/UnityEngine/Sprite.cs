// Stand-in for Unity's Sprite: a named image; its local bounds are settable here since no image is loaded.
namespace UnityEngine
{
    public partial class Sprite : Object
    {
        public Bounds bounds { get; set; }
    }
}
