// Stand-in for Unity's UI GridLayoutGroup: places its children in cells of cellSize, constraintCount to a row.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public partial class GridLayoutGroup : LayoutGroup
    {
        private int m_ConstraintCount = 2;

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); }
        }

        internal override List<Rect> Arrange(List<RectTransform> children)
        {
            List<Rect> places = new List<Rect>();
            for (int i = 0; i < children.Count; i++)
                places.Add(new Rect(i % m_ConstraintCount * cellSize.x, i / m_ConstraintCount * cellSize.y, cellSize.x, cellSize.y));
            return places;
        }
    }
}
