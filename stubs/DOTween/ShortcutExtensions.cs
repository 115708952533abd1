// Stand-in for DOTween's Transform shortcuts (DOMove*, DOLocalMove*, DORotate, DOScale, punches, shakes,
// DOLocalPath, DOJump, DOSpiral, DOKill) as the game calls them. Punches and shakes oscillate about the start value
// and end on it; shake directions come from UnityEngine.Random.
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static T On<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        internal static float Snap(float v, bool snapping) => snapping ? (float)Math.Round(v) : v;

        internal static Vector3 Snap(Vector3 v, bool snapping) =>
            snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;

        static Tweener Vec(Transform t, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snapping) =>
            DOTween.To(get, v => set(Snap(v, snapping)), end, duration).On(t);

        static Tweener Axis(Transform t, Func<Vector3> get, Action<Vector3> set, int axis, float end, float duration, bool snapping) =>
            DOTween.To(() => Get(get(), axis), x => set(With(get(), axis, Snap(x, snapping))), end, duration).On(t);

        static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        static Vector3 With(Vector3 v, int axis, float x)
        {
            if (axis == 0) v.x = x;
            else if (axis == 1) v.y = x;
            else v.z = x;
            return v;
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Vec(t, () => t.position, v => t.position = v, endValue, duration, snapping);

        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, () => t.position, v => t.position = v, 0, endValue, duration, snapping);

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, () => t.position, v => t.position = v, 1, endValue, duration, snapping);

        public static Tweener DOMoveZ(this Transform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, () => t.position, v => t.position = v, 2, endValue, duration, snapping);

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Vec(t, () => t.localPosition, v => t.localPosition = v, endValue, duration, snapping);

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, () => t.localPosition, v => t.localPosition = v, 0, endValue, duration, snapping);

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, () => t.localPosition, v => t.localPosition = v, 1, endValue, duration, snapping);

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            Vec(t, () => t.localScale, v => t.localScale = v, endValue, duration, false);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        // Fast turns each angle the short way; FastBeyond360 goes the whole way from the start angles.
        static Tweener Rotate(Transform t, Func<Vector3> get, Action<Quaternion> set, Vector3 end, float duration, RotateMode mode) =>
            DOTween.To(get, v => set(Quaternion.Euler(v)), end, duration,
                mode == RotateMode.Fast ? (a, b) => a + new Vector3(Turn(a.x, b.x), Turn(a.y, b.y), Turn(a.z, b.z)) : null).On(t);

        static float Turn(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(t, () => t.eulerAngles, q => t.rotation = q, endValue, duration, mode);

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(t, () => t.localEulerAngles, q => t.localRotation = q, endValue, duration, mode);

        // A decaying oscillation: out along the punch, back past the start by `elasticity`, vibrato half-swings.
        static float PunchWave(float k, int vibrato, float elasticity)
        {
            float s = (float)Math.Sin(Math.PI * Math.Max(1, vibrato) * k);
            // Elasticity scales the backward half-swings exactly as passed, with no clamping in
            // this stub, whereas DOTween keeps it within 0 to 1.
            if (s < 0f) s *= elasticity;
            return s * (1f - k);
        }

        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            Vector3 start = Vector3.zero;
            return new ProgressTweener(duration, () => start = t.localPosition,
                k => t.localPosition = Snap(start + punch * PunchWave(k, vibrato, elasticity), snapping)).On(t);
        }

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = Vector3.zero;
            return new ProgressTweener(duration, () => start = t.localScale,
                k => t.localScale = start + punch * PunchWave(k, vibrato, elasticity)).On(t);
        }

        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Quaternion start = Quaternion.identity;
            return new ProgressTweener(duration, () => start = t.localRotation,
                k => t.localRotation = start * Quaternion.Euler(punch * PunchWave(k, vibrato, elasticity))).On(t);
        }

        // Shake points: from zero through vibrato-per-second random offsets (each turned roughly away from
        // the last, within `randomness` degrees) back to zero, shrinking when fadeOut.
        static Vector3[] ShakePoints(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            var points = new Vector3[n + 1];
            float angle = Random.Range(0f, 360f);
            for (int i = 1; i < n; i++)
            {
                if (i > 1) angle += 180f + Random.Range(-randomness, randomness);
                float rad = angle * (float)(Math.PI / 180);
                float size = fadeOut ? 1f - (i - 1) / (float)n : 1f;
                points[i] = new Vector3((float)Math.Cos(rad) * strength.x, (float)Math.Sin(rad) * strength.y,
                    Random.Range(-1f, 1f) * strength.z) * size;
            }
            return points;
        }

        static Vector3 Along(Vector3[] points, float k)
        {
            int n = points.Length - 1;
            float s = Mathf.Clamp01(k) * n;
            int i = Math.Min(n - 1, (int)s);
            return points[i] + (points[i + 1] - points[i]) * (s - i);
        }

        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = Vector3.zero;
            Vector3[] points = null;
            return new ProgressTweener(duration, () =>
            {
                start = t.localPosition;
                points = ShakePoints(duration, strength, vibrato, randomness, fadeOut);
            }, k => t.localPosition = Snap(start + Along(points, k), snapping)).On(t);
        }

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            t.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);

        public static Tweener DOShakeRotation(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Quaternion start = Quaternion.identity;
            Vector3[] points = null;
            return new ProgressTweener(duration, () =>
            {
                start = t.localRotation;
                points = ShakePoints(duration, strength, vibrato, randomness, fadeOut);
            }, k => t.localRotation = start * Quaternion.Euler(Along(points, k))).On(t);
        }

        public static Tweener DOShakeRotation(this Transform t, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            t.DOShakeRotation(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);

        // A straight-line path from the start through each waypoint, at even speed along its length.
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            // PathType, pathMode and resolution are never read, so every path runs in straight
            // segments; DOTween also offers curved path types, and resolution there sets how
            // finely such a curve is sampled.
            Vector3[] points = null;
            float[] at = null;
            return new ProgressTweener(duration, () =>
            {
                points = new Vector3[path.Length + 1];
                points[0] = t.localPosition;
                Array.Copy(path, 0, points, 1, path.Length);
                at = new float[points.Length];
                for (int i = 1; i < points.Length; i++) at[i] = at[i - 1] + (points[i] - points[i - 1]).magnitude;
            }, k =>
            {
                float d = k * at[at.Length - 1];
                int i = 1;
                while (i < at.Length - 1 && at[i] < d) i++;
                float seg = at[i] - at[i - 1];
                t.localPosition = seg > 0f ? points[i - 1] + (points[i] - points[i - 1]) * ((d - at[i - 1]) / seg) : points[i];
            }).On(t);
        }

        // Moves straight to the end while hopping numJumps times up to jumpPower.
        public static Sequence DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = Vector3.zero;
            int jumps = Math.Max(1, numJumps);
            Tweener move = new ProgressTweener(duration, () => start = t.position, k =>
            {
                float f = k * jumps - (float)Math.Floor(k * jumps);
                if (k >= 1f) f = 0f;
                Vector3 p = start + (endValue - start) * k;
                p.y += jumpPower * 4f * f * (1f - f);
                t.position = Snap(p, snapping);
            }).SetEase(Ease.Linear).On(t);
            return DOTween.Sequence().Append(move).On(t);
        }

        // Circles about the start in the plane across `axis`, the radius growing at `speed` (and shrinking
        // back for ExpandThenContract), `frequency` turns, moving `depth` along the axis.
        public static Tweener DOSpiral(this Transform t, float duration, Vector3? axis = null, SpiralMode mode = SpiralMode.Expand, float speed = 1f, float frequency = 10f, float depth = 0f, bool snapping = false)
        {
            Vector3 start = Vector3.zero;
            Vector3 ax = (axis ?? Vector3.forward).normalized;
            Vector3 u = Vector3.Cross(ax, Vector3.up);
            if (u.sqrMagnitude < 1e-6f) u = Vector3.Cross(ax, Vector3.right);
            u = u.normalized;
            Vector3 v = Vector3.Cross(ax, u);
            return new ProgressTweener(duration, () => start = t.localPosition, k =>
            {
                float grow = mode == SpiralMode.ExpandThenContract ? (k < 0.5f ? k : 1f - k) : k;
                float r = speed * duration * grow;
                float a = (float)(2 * Math.PI) * frequency * k;
                t.localPosition = Snap(start + (u * (float)Math.Cos(a) + v * (float)Math.Sin(a)) * r + ax * (depth * k), snapping);
            }).On(t);
        }
    }
}
