// Stand-in for Unity Standard Assets' Bloom image effect: keeps its intensity; draws nothing.
namespace UnityStandardAssets.ImageEffects
{
    public class Bloom : PostEffectsBase
    {
        public float bloomIntensity = 0.5f;
    }
}
