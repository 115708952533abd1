// Stand-in for DOTween's Sequence: tweens placed on one timeline (Append, Insert, AppendInterval), played
// as one tween; each nested tween starts when the timeline first reaches it and is set from the timeline.
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Join, Prepend, PrependInterval and the callback inserts (AppendCallback, InsertCallback) of
    /// DOTween's Sequence are not given by this stub, so only Append, Insert and AppendInterval
    /// place anything on the timeline.
    /// </summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> entries = new List<(float, Tween)>();
        float lastPosition;

        internal Sequence() : base(0f) { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.parent != null || !t.active) return this;
            TweenManager.Remove(t);
            t.parent = this;
            entries.Add((atPosition, t));
            if (atPosition + t.TotalWithDelay > duration) duration = atPosition + t.TotalWithDelay;
            return this;
        }

        protected override void Apply(float eased, int incLoops)
        {
            float p = eased * duration;
            if (p >= lastPosition)
            {
                for (int i = 0; i < entries.Count; i++) Render(entries[i], p);
            }
            else
            {
                for (int i = entries.Count - 1; i >= 0; i--) Render(entries[i], p);
            }
            lastPosition = p;
        }

        static void Render((float at, Tween tween) entry, float p)
        {
            Tween t = entry.tween;
            if (!t.active) return;
            float local = p - entry.at;
            if (local < 0f && !t.started) return;
            float clamped = local < 0f ? 0f : (local > t.TotalWithDelay ? t.TotalWithDelay : local);
            if (t.started && clamped == t.elapsed) return;
            t.SetElapsed(clamped, true);
        }

        internal void KillNested()
        {
            foreach (var e in entries)
            {
                e.tween.parent = null;
                e.tween.Kill();
            }
        }
    }
}
