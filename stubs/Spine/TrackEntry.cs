// Stand-in for Spine's TrackEntry: one animation played on a track; its time runs on the clock after its delay.
namespace Spine
{
    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float AnimationStart { get; set; }
        public float AnimationEnd { get; set; }
        public TrackEntry Next { get; internal set; }
        internal int loopsDone;

        public float AnimationTime
        {
            get
            {
                float length = AnimationEnd - AnimationStart;
                if (Loop) return length > 0f ? AnimationStart + TrackTime % length : AnimationStart;
                return System.Math.Min(AnimationStart + TrackTime, AnimationEnd);
            }
        }
    }
}
