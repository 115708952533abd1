// Stand-in for Unity's RectOffset: the padding a layout keeps.
namespace UnityEngine
{
    public partial class RectOffset
    {
        public int left { get; set; }
        public int top { get; set; }
    }
}
