// Stand-in for NGUI's TweenAlpha: runs the alpha of the widget or panel on its GameObject from `from` to `to`.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIRect mRect;

    UIRect Target
    {
        get
        {
            if (mRect == null) mRect = GetComponent<UIRect>();
            return mRect;
        }
    }

    public float value
    {
        get { return Target != null ? Target.alpha : 0f; }
        set { if (Target != null) Target.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }
}
