// Stand-in for Unity Standard Assets' BlurOptimized image effect: a component the game switches on and off; draws nothing.
namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : PostEffectsBase
    {
    }
}
