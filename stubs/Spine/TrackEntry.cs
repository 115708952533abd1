// Stand-in for Spine's TrackEntry: one animation played on a track; its time runs on the clock after its delay.
namespace Spine
{
    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float AnimationEnd { get; set; } // the animation runs from 0 to here
        public TrackEntry Next { get; internal set; }
        internal int loopsDone;

        public float AnimationTime
        {
            get
            {
                if (Loop) return AnimationEnd > 0f ? TrackTime % AnimationEnd : 0f;
                return System.Math.Min(TrackTime, AnimationEnd);
            }
        }
    }
}
