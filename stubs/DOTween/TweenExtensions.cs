// Stand-in for DOTween's TweenExtensions: Kill is called on the tween as an extension, so a tween that was
// never made (null) is let be rather than failing.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.KillTween(complete);
        }
    }
}
