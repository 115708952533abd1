using UnityEngine;
using DG.Tweening;

/// <summary>
/// Sits on a HUD animator's object: its animation events pass their EventEnum to the HUD, and
/// DoUsedFeedback pops the object (the HUD eggs use it when one is filled).
/// </summary>
public class UIAnimEvents : MonoBehaviour
{
    public enum EventEnum
    {
        JUMP_ON_HEAD,
        PULSE,
        EARTH_OFF,
        ALT_EXIT,
        ALT_DOT_ON,
        ALT_DOT_OFF,
        COMBO_ON,
        DRAGON_HP_ON,
        DRAGON_HP_OFF
    }

    private Vector3 restScale;
    private Sequence feedbackSequence;

    void Awake()
    {
        restScale = transform.localScale;
    }

    /// <summary>
    /// Called by animation events.
    /// </summary>
    public void Events(EventEnum _Event)
    {
        jUIControl.m_Instance.HUD.Events(_Event);
    }

    /// <summary>
    /// After delay, scales up to scaleSize and back, scaleTime each way, with a punch of
    /// punchStrength units toward punchAngle degrees (-90 is down). Runs on unscaled time.
    /// </summary>
    public void DoUsedFeedback(float delay, float scaleSize, float scaleTime, float punchStrength, float punchAngle)
    {
        if (feedbackSequence != null && feedbackSequence.IsPlaying())
        {
            feedbackSequence.Complete();
        }

        Vector3 punch = new Vector3(Mathf.Cos(punchAngle * Mathf.Deg2Rad), Mathf.Sin(punchAngle * Mathf.Deg2Rad), 0f) * punchStrength;

        feedbackSequence = DOTween.Sequence().SetUpdate(true);
        feedbackSequence.AppendInterval(delay);
        feedbackSequence.Append(transform.DOScale(restScale * scaleSize, scaleTime).SetEase(Ease.OutBack));
        feedbackSequence.Insert(delay, transform.DOPunchPosition(punch, scaleTime * 2f));
        feedbackSequence.Append(transform.DOScale(restScale, scaleTime).SetEase(Ease.OutBounce));
    }
}
