// Stand-in for Unity's immediate-mode GUI: draws nothing.
namespace UnityEngine
{
    public partial class GUI
    {
        public static void Label(Rect position, string text)
        {
        }
    }
}
