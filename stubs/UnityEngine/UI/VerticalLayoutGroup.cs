// Stand-in for Unity's UI VerticalLayoutGroup: stacks its children top to bottom at their own sizes, spacing apart.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override List<Rect> Arrange(List<RectTransform> children)
        {
            List<Rect> places = new List<Rect>();
            float y = 0f;
            foreach (RectTransform c in children)
            {
                Vector2 size = c.Size;
                places.Add(new Rect(0f, y, size.x, size.y));
                y += size.y + spacing;
            }
            return places;
        }
    }
}
