// Stand-in for Unity Standard Assets' ColorCorrectionCurves image effect: keeps its saturation; draws nothing.
namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : PostEffectsBase
    {
        public float saturation = 1f;
    }
}
