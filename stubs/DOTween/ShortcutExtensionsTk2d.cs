// Stand-in for DOTween's tk2d shortcuts (ShortcutExtensionsTk2d): colour and alpha tweens on tk2d sprites.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensionsTk2d
    {
        public static Tweener DOFade(this tk2dBaseSprite target, float endValue, float duration) =>
            ShortcutExtensionsModules.Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOColor(this tk2dBaseSprite target, Color endValue, float duration) =>
            DOTween.To(() => target.color, c => target.color = c, endValue, duration).On(target);
    }
}
