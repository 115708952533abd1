// Stand-in for Unity's UI LayoutRebuilder: a forced rebuild lays out the layout groups at and under a rectangle now.
namespace UnityEngine.UI
{
    public partial class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (LayoutGroup g in layoutRoot.GetComponentsInChildren<LayoutGroup>())
                if (g.enabled)
                    g.Layout();
        }
    }
}
