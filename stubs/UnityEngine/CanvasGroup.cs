// Stand-in for Unity's CanvasGroup: keeps the alpha applied to the UI under it.
namespace UnityEngine
{
    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
