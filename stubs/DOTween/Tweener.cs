// Stand-in for DOTween's Tweener: a tween of one value from its start (read when the tween starts, or at
// From()) to an end value, relative or absolute, written back through a setter each step.
using System;

namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        protected Tweener(float duration) : base(duration) { }

        // From(): the tween runs from the given value to the current one, and jumps to the given value now.
        internal abstract void MakeFrom();
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp; // unclamped
        readonly Func<T, T, T> add;
        readonly Func<T, T, T> fixEnd; // (start, end) -> end, e.g. shortest rotation
        readonly T endArg;
        T start, end;
        bool captured;

        public ValueTweener(Func<T> getter, Action<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> fixEnd = null) : base(duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.lerp = lerp;
            this.add = add;
            this.fixEnd = fixEnd;
            endArg = endValue;
        }

        protected override void Startup()
        {
            if (captured) return;
            start = getter();
            end = isRelative ? add(start, endArg) : endArg;
            if (fixEnd != null && !isRelative) end = fixEnd(start, end);
        }

        internal override void MakeFrom()
        {
            if (started) return;
            captured = true;
            end = getter();
            start = isRelative ? add(end, endArg) : endArg;
            setter(start);
        }

        protected override void Apply(float eased, int incLoops) => setter(lerp(start, end, eased + incLoops));
    }

    // A tween whose value at each eased progress is worked out by a function (punches, shakes, paths, jumps).
    internal sealed class ProgressTweener : Tweener
    {
        readonly Action startup;
        readonly Action<float> apply;

        public ProgressTweener(float duration, Action startup, Action<float> apply) : base(duration)
        {
            this.startup = startup;
            this.apply = apply;
        }

        protected override void Startup() => startup?.Invoke();

        internal override void MakeFrom() { }

        protected override void Apply(float eased, int incLoops) => apply(eased);
    }
}
