// Stand-in for Unity's SpriteRenderer: keeps its sprite, colour and size (the sprite's size when one is set); its
// bounds are that size around the sprite's centre, placed by the transform. Draws nothing.
namespace UnityEngine
{
    public partial class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;

        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                m_Sprite = value;
                if (value != null)
                    size = value.bounds.size;
            }
        }

        internal override Bounds LocalBounds()
        {
            return new Bounds(m_Sprite != null ? m_Sprite.bounds.center : Vector3.zero, size);
        }
    }
}
