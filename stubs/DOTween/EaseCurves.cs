// Stand-in for DOTween's easing: the eased curves of the Ease values the game names (t in 0..1 to eased 0..1).
using System;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        const float HalfPi = (float)(Math.PI / 2);

        public static float Evaluate(Ease ease, float t, float overshoot, float period)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - (float)Math.Pow(1f - t, 4);
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.InBack: return (overshoot + 1f) * t * t * t - overshoot * t * t;
                case Ease.OutBack: return 1f + (overshoot + 1f) * (float)Math.Pow(t - 1f, 3) + overshoot * (t - 1f) * (t - 1f);
                case Ease.OutBounce: return Bounce(t);
                case Ease.OutElastic: return Elastic(t, period);
                case Ease.Flash: return Flash(t, overshoot, false);
                case Ease.InFlash: return Flash(t, overshoot, true);
                default: return 1f - (1f - t) * (1f - t); // Unset and OutQuad: the default ease
            }
        }

        static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }

        static float Elastic(float t, float period)
        {
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            float p = period > 0f ? period : 0.3f;
            return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - p / 4f) * (2 * Math.PI) / p)) + 1f;
        }

        // Flash: the value goes back and forth between start and end `flashes` times (an odd count ends on
        // the end value, an even one back on the start); InFlash lets the flashes grow in over the tween.
        static float Flash(float t, float flashes, bool grow)
        {
            int n = Math.Max(1, (int)Math.Round(flashes));
            float s = t * n;
            int i = Math.Min(n - 1, (int)s);
            float f = Math.Min(1f, s - i);
            float v = i % 2 == 0 ? f : 1f - f;
            return grow ? v * t : v;
        }
    }
}
