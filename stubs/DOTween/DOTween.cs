// Stand-in for DOTween's static entry (DG.Tweening.DOTween): To for the value types the game tweens,
// Sequence, PauseAll, PlayAll and Kill by target or id. Tweens run on the tween manager below.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>
        /// Only float, int, Vector2, Vector3 and Color can be tweened with To in this stub, while
        /// DOTween's own To also takes other types such as double, long, Vector4 and Quaternion.
        /// </summary>
        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        public static Tweener To(Func<int> getter, Action<int> setter, int endValue, float duration) =>
            new ValueTweener<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t), (a, b) => a + b);

        public static Tweener To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration) =>
            new ValueTweener<Vector2>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) =>
            To(getter, setter, endValue, duration, null);

        // fixEnd turns the end value about the start value (the short way round, for rotations).
        internal static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, Func<Vector3, Vector3, Vector3> fixEnd) =>
            new ValueTweener<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, fixEnd);

        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration) =>
            new ValueTweener<Color>(getter, setter, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));

        public static Sequence Sequence() => new Sequence();

        public static int PauseAll() => TweenManager.ForAll(t => { bool was = t.IsPlaying(); t.Pause(); return was; });

        public static int PlayAll() => TweenManager.ForAll(t => { bool was = t.IsPlaying(); t.Play(); return !was && t.IsPlaying(); });

        public static int Kill(object targetOrId, bool complete = false) => TweenManager.ForAll(t =>
        {
            bool match = t.active && (Equals(t.id, targetOrId) || Equals(t.target, targetOrId));
            if (match) t.KillTween(complete);
            return match;
        });
    }

    // Runs every top-level tween: Normal ones after the frame's updates, Fixed ones after each fixed step.
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            HostLoop.Updating += () => Tick(UpdateType.Normal);
            HostLoop.FixedStepped += () => Tick(UpdateType.Fixed);
            HostLoop.Resetting += Clear;
        }

        internal static void Add(Tween t) => tweens.Add(t);

        static void Clear()
        {
            foreach (Tween t in tweens) t.active = t.playing = false;
            tweens.Clear();
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        internal static int ForAll(Func<Tween, bool> action)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray()) if (action(t)) n++;
            return n;
        }

        static void Tick(UpdateType type)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || t.updateType != type) continue;
                if (t.TargetDestroyed) { t.Kill(); continue; }
                if (!t.playing || t.complete) continue;
                float dt = type == UpdateType.Fixed ? Time.fixedDeltaTime : t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                t.Advance(dt);
            }
        }
    }
}
