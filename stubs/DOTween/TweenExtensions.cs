// Stand-in for DOTween's TweenExtensions: Kill, IsActive and Rewind are called on the tween as extensions, so a
// tween that was never made (null) is let be rather than failing.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.KillTween(complete);
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        // Back to the start, delay included, and paused.
        public static void Rewind(this Tween t)
        {
            if (t == null || !t.active) return;
            if (t.started) t.SetElapsed(0f, false);
            t.Pause();
        }
    }
}
