/*
 * Forwards animation events to the HUD and plays a scale-and-punch feedback tween on its own
 * transform, measured against the scale it had on Awake.
 */
using UnityEngine;
using DG.Tweening;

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

    public void DoUsedFeedback(float delay, float scaleSize, float scaleTime, float punchStrength, float punchAngle)
    {
        // A running feedback is jumped to its end first, so the new one starts from the rest scale
        // rather than a mid-tween size.
        if (feedbackSequence != null && feedbackSequence.IsPlaying())
        {
            feedbackSequence.Complete();
        }

        // Turns punchAngle degrees into a direction, where 0 punches right and 90 punches up, then
        // scales it by punchStrength.
        Vector3 punch = new Vector3(Mathf.Cos(punchAngle * Mathf.Deg2Rad), Mathf.Sin(punchAngle * Mathf.Deg2Rad), 0f) * punchStrength;

        // Updates in unscaled time, so the feedback still plays while time is paused or slowed.
        feedbackSequence = DOTween.Sequence().SetUpdate(true);
        feedbackSequence.AppendInterval(delay);
        feedbackSequence.Append(transform.DOScale(restScale * scaleSize, scaleTime).SetEase(Ease.OutBack));
        feedbackSequence.Insert(delay, transform.DOPunchPosition(punch, scaleTime * 2f));
        feedbackSequence.Append(transform.DOScale(restScale, scaleTime).SetEase(Ease.OutBounce));
    }
}
