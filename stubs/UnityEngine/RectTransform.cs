// Stand-in for Unity's RectTransform: a Transform with a rectangle. anchoredPosition is the pivot's place relative to
// its anchor point in the parent's rectangle (kept in localPosition); sizeDelta is the size beyond the anchors' span.
// Anchors and pivot sit at the centre unless a layout group drives the rectangle.
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorPoint(); }
            set
            {
                Vector2 p = AnchorPoint() + value;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        internal Vector2 Size
        {
            get
            {
                Vector2 ps = parent is RectTransform p ? p.Size : Vector2.zero;
                return new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + sizeDelta.x, ps.y * (m_AnchorMax.y - m_AnchorMin.y) + sizeDelta.y);
            }
        }

        // The anchor reference point in the parent's local space (the parent's rectangle is placed by its pivot).
        private Vector2 AnchorPoint()
        {
            if (!(parent is RectTransform p))
                return Vector2.zero;
            Vector2 ps = p.Size;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(ps.x * (ax - p.m_Pivot.x), ps.y * (ay - p.m_Pivot.y));
        }
    }
}
