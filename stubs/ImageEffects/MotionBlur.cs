// Stand-in for Unity Standard Assets' MotionBlur image effect: a component the game switches on and off; draws nothing.
namespace UnityStandardAssets.ImageEffects
{
    public class MotionBlur : PostEffectsBase
    {
    }
}
