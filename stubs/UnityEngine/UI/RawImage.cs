// Stand-in for Unity's UI RawImage: keeps its texture and the part of it shown (uvRect). Draws nothing.
namespace UnityEngine.UI
{
    public partial class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }
}
