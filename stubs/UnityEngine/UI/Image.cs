// Stand-in for Unity's UI Image: keeps its sprite and fill amount (0 to 1). Draws nothing.
namespace UnityEngine.UI
{
    public partial class Image : Graphic
    {
        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }
}
