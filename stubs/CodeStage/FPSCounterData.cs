// Stand-in for Advanced FPS Counter's FPS counter: no readings are kept, so its resets clear nothing.
namespace CodeStage.AdvancedFPSCounter
{
    public class FPSCounterData
    {
        public void ResetAverage()
        {
        }

        public void ResetMinMax()
        {
        }
    }
}
