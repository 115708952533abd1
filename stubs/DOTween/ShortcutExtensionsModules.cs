// Stand-in for DOTween's shortcuts on UI, sprite, material, camera, light and audio types as the game calls
// them: each tweens the one value it names (alpha keeps the colour's RGB as it is meanwhile).
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsModules
    {
        internal static Tweener Fade(object target, Func<Color> get, Action<Color> set, float endValue, float duration) =>
            DOTween.To(() => get().a, a =>
            {
                Color c = get();
                c.a = a;
                set(c);
            }, endValue, duration).On(target);

        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this Text target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this Material target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration).On(target);

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.To(() => target.volume, v => target.volume = v, endValue, duration).On(target);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.anchoredPosition.y, y =>
            {
                Vector2 p = target.anchoredPosition;
                p.y = ShortcutExtensions.Snap(y, snapping);
                target.anchoredPosition = p;
            }, endValue, duration).On(target);

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration) =>
            DOTween.To(() => target.fieldOfView, v => target.fieldOfView = v, endValue, duration).On(target);

        public static Tweener DOIntensity(this Light target, float endValue, float duration) =>
            DOTween.To(() => target.intensity, v => target.intensity = v, endValue, duration).On(target);

        public static Tweener DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration) =>
            DOTween.To(() =>
            {
                target.GetFloat(floatName, out float v);
                return v;
            }, v => target.SetFloat(floatName, v), endValue, duration).On(target);
    }
}
