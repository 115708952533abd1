// Stand-in for DOTween's enums (DG.Tweening): only the values this game names, plus Unset for eases left unset.
namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InQuart, OutQuart, InQuint,
        InBack, OutBack, OutBounce, OutElastic, Flash, InFlash
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360 }

    public enum PathType { Linear }

    public enum PathMode { Full3D }

    public enum SpiralMode { Expand, ExpandThenContract }

    public enum UpdateType { Normal, Fixed }

    public delegate void TweenCallback();
}
