// Stand-in for DOTween's Tween: the timing shared by tweeners and sequences (delay, loops, ease, callbacks,
// play state), advanced by the tween manager on the stand-in clock or by the sequence that holds it.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target, id;
        internal float duration, delay, overshoot = 1.70158f, period;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal AnimationCurve easeCurve;
        internal bool isRelative, isIndependentUpdate, autoKill = true;
        internal UpdateType updateType;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal Sequence parent;
        internal bool active = true, playing = true, started, complete;
        internal float elapsed; // time since first played, delay included
        int lastLoop = -1;

        protected Tween(float duration)
        {
            this.duration = Math.Max(0f, duration);
            TweenManager.Add(this);
        }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal float TotalWithDelay => delay + (loops < 0 ? duration : duration * loops);

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        // Captures start values the first time the tween runs.
        protected virtual void Startup() { }

        // Applies the eased progress (0..1, beyond for overshooting eases) of the loop; incLoops counts Incremental loops.
        protected abstract void Apply(float eased, int incLoops);

        internal void EnsureStarted()
        {
            if (started) return;
            started = true;
            Startup();
            onStart?.Invoke();
        }

        internal void Advance(float dt) => SetElapsed(elapsed + dt, true);

        internal void SetElapsed(float t, bool callbacks)
        {
            if (t < delay)
            {
                if (started) RenderLoop(0f, 0);
                elapsed = t;
                complete = false;
                return;
            }
            EnsureStarted();
            float full = parent != null && loops < 0 ? duration : FullDuration;
            float e = Math.Min(t - delay, full);
            bool done = duration <= 0f || e >= full;
            int loop = done ? (loops > 0 && duration > 0f ? loops - 1 : Math.Max(lastLoop, 0)) : (int)(e / duration);
            float pos = done ? duration : e - loop * duration;
            // Crossing into a later loop first finishes the one before (a sequence's nested tweens reach their ends).
            if (lastLoop >= 0 && loop > lastLoop) RenderLoop(duration, lastLoop);
            RenderLoop(pos, loop);
            lastLoop = loop;
            elapsed = t;
            if (!callbacks || !active) { complete = done; return; }
            onUpdate?.Invoke();
            if (done && !complete && active) Finish();
            complete = done;
        }

        void Finish()
        {
            complete = true;
            if (parent == null) playing = false;
            onComplete?.Invoke();
            if (autoKill && parent == null) KillTween(false);
        }

        void RenderLoop(float pos, int loop)
        {
            if (TargetDestroyed) return;
            bool back = loopType == LoopType.Yoyo && loop % 2 == 1;
            float p = back ? duration - pos : pos;
            float eased = duration <= 0f ? 1f
                : easeCurve != null ? easeCurve.Evaluate(p / duration)
                : EaseCurves.Evaluate(ease, p / duration, overshoot, period);
            Apply(eased, loopType == LoopType.Incremental ? loop : 0);
        }

        internal void KillTween(bool complete)
        {
            if (!active) return;
            if (complete) Complete();
            if (!active) return;
            active = false;
            playing = false;
            TweenManager.Remove(this);
            if (this is Sequence s) s.KillNested();
        }

        public void Complete()
        {
            if (!active || complete) return;
            // An endless loop is played on to the end of the loop it is in and then finished,
            // whereas DOTween's Complete leaves a tween with infinite loops as it is.
            if (loops < 0)
            {
                // An endless loop completes at the end of the loop it is in.
                float loopStart = delay + Math.Max(lastLoop, 0) * duration;
                SetElapsed(loopStart + duration - 1e-5f, false);
                RenderLoop(duration, Math.Max(lastLoop, 0));
                Finish();
                return;
            }
            SetElapsed(TotalWithDelay, true);
        }

        public Tween Pause() { playing = false; return this; }

        public Tween Play() { if (active && !complete) playing = true; return this; }

        public bool IsPlaying() => active && playing && !complete;

        public float Duration(bool includeLoops = true) => includeLoops ? FullDuration : duration;

        float Elapsed(bool includeLoops)
        {
            float e = Math.Max(0f, elapsed - delay);
            return includeLoops ? e : e - Math.Max(lastLoop, 0) * duration;
        }

        public float ElapsedPercentage(bool includeLoops = true)
        {
            if (duration <= 0f) return complete ? 1f : 0f;
            return Math.Min(1f, Elapsed(includeLoops) / Duration(includeLoops));
        }

        public CustomYieldInstruction WaitForCompletion() => new TweenWait(this);

        sealed class TweenWait : CustomYieldInstruction
        {
            readonly Tween tween;

            public TweenWait(Tween tween) { this.tween = tween; }

            public override bool keepWaiting => tween.active && !tween.complete;
        }
    }
}
