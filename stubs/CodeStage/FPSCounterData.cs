// Stand-in for Advanced FPS Counter's FPS counter: the frame rate of the last frame, its running average and its
// lowest and highest readings, each of which can be cleared.
namespace CodeStage.AdvancedFPSCounter
{
    public class FPSCounterData
    {
        public float LastValue { get; private set; }
        public float LastAverageValue { get; private set; }
        public float LastMinimumValue { get; private set; }
        public float LastMaximumValue { get; private set; }

        float sum;
        int samples;
        bool hasMinMax;

        internal void Sample(float frameSeconds)
        {
            if (frameSeconds <= 0f) return;
            LastValue = 1f / frameSeconds;
            sum += LastValue;
            samples++;
            LastAverageValue = sum / samples;
            if (!hasMinMax || LastValue < LastMinimumValue) LastMinimumValue = LastValue;
            if (!hasMinMax || LastValue > LastMaximumValue) LastMaximumValue = LastValue;
            hasMinMax = true;
        }

        public void ResetAverage()
        {
            sum = 0f;
            samples = 0;
            LastAverageValue = 0f;
        }

        public void ResetMinMax()
        {
            hasMinMax = false;
            LastMinimumValue = 0f;
            LastMaximumValue = 0f;
        }
    }
}
