// Stand-in for Unity's GradientColorKey: a key's colour (its time is read by nobody here).
namespace UnityEngine
{
    public partial struct GradientColorKey
    {
        public Color color;

        public GradientColorKey(Color col, float time)
        {
            color = col;
        }
    }
}
