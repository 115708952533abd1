// Stand-in for Unity's UI Text: keeps its string. Draws nothing.
namespace UnityEngine.UI
{
    public partial class Text : Graphic
    {
        public string text { get; set; } = "";
    }
}
