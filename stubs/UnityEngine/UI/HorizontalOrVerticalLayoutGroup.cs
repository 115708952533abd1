// Stand-in for Unity's UI HorizontalOrVerticalLayoutGroup: a layout group that keeps a spacing between children.
namespace UnityEngine.UI
{
    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }
}
