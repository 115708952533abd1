// Stand-in for Spine's AnimationState: tracks that play one entry each and queue the next; entries advance on
// the clock (Update), raise Complete at each end of their animation and hand over to the queued entry at its
// delay. An animation the skeleton data lacks plays as a blank zero-length one.
using System.Collections.Generic;

namespace Spine
{
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public event TrackEntryDelegate Complete;

        readonly SkeletonData data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(SkeletonData data)
        {
            this.data = data;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = NewEntry(animationName, loop);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry last = trackIndex < tracks.Count ? tracks[trackIndex] : null;
            if (last == null)
            {
                TrackEntry first = SetAnimation(trackIndex, animationName, loop);
                first.Delay = delay;
                return first;
            }
            while (last.Next != null) last = last.Next;
            TrackEntry entry = NewEntry(animationName, loop);
            // A delay of 0 or less counts from the end of the entry before it.
            entry.Delay = delay <= 0f ? delay + last.AnimationEnd : delay;
            if (entry.Delay < 0f) entry.Delay = 0f;
            last.Next = entry;
            return entry;
        }

        public void ClearTracks()
        {
            tracks.Clear();
        }

        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null) continue;
                float step = delta;
                if (entry.Delay > 0f)
                {
                    entry.Delay -= step;
                    if (entry.Delay > 0f) continue;
                    step = -entry.Delay;
                    entry.Delay = 0f;
                }
                float length = entry.AnimationEnd;
                entry.TrackTime += step;
                int loops = length > 0f ? (int)(entry.TrackTime / length) : (entry.TrackTime > 0f ? 1 : 0);
                if (loops > entry.loopsDone && (entry.Loop || entry.loopsDone == 0))
                {
                    entry.loopsDone = loops;
                    Complete?.Invoke(entry);
                }

                TrackEntry next = entry.Next;
                if (next != null && tracks[i] == entry && entry.TrackTime >= next.Delay)
                {
                    next.TrackTime = entry.TrackTime - next.Delay;
                    next.Delay = 0f;
                    tracks[i] = next;
                }
            }
        }

        TrackEntry NewEntry(string animationName, bool loop)
        {
            Animation anim = (data != null ? data.FindAnimation(animationName) : null) ?? new Animation(animationName, 0f);
            return new TrackEntry { Animation = anim, Loop = loop, AnimationEnd = anim.Duration };
        }
    }
}
