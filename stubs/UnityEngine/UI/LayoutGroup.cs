// Stand-in for Unity's UI LayoutGroup: places its active child RectTransforms inside its padding, aligned by
// childAlignment; it lays them out after Update each frame and when a rebuild is forced. Draws nothing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }

        // Each child's top-left corner and size, measured right and down from the padded top-left of this rectangle.
        internal abstract List<Rect> Arrange(List<RectTransform> children);

        internal void Layout()
        {
            if (!(transform is RectTransform self))
                return;
            List<RectTransform> children = new List<RectTransform>();
            foreach (Transform t in self)
                if (t is RectTransform rt && t.gameObject.activeSelf)
                    children.Add(rt);
            List<Rect> places = Arrange(children);
            float right = 0f, bottom = 0f;
            foreach (Rect r in places)
            {
                right = Mathf.Max(right, r.x + r.width);
                bottom = Mathf.Max(bottom, r.y + r.height);
            }
            // Centred alignment shares the room left over in the rectangle on both sides.
            Vector2 size = self.Size;
            bool centred = childAlignment == TextAnchor.MiddleCenter;
            float dx = padding.left + (centred ? (size.x - padding.left - right) * 0.5f : 0f);
            float dy = padding.top + (centred ? (size.y - padding.top - bottom) * 0.5f : 0f);
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform c = children[i];
                Rect r = places[i];
                c.m_AnchorMin = c.m_AnchorMax = new Vector2(0f, 1f);
                c.sizeDelta = new Vector2(r.width, r.height);
                c.anchoredPosition = new Vector2(dx + r.x + r.width * c.m_Pivot.x, -(dy + r.y + r.height * (1f - c.m_Pivot.y)));
            }
        }

        [ModuleInitializer]
        internal static void Register()
        {
            HostLoop.Updating += () =>
            {
                foreach (LayoutGroup g in FindObjectsOfType<LayoutGroup>())
                    if (g.enabled)
                        g.Layout();
            };
        }
    }
}
