// Stand-in for tk2d's older animated sprite: a sprite that plays clips itself through an animator on the
// same GameObject, and calls animationCompleteDelegate(sprite, clipId) when a Once clip ends.
using UnityEngine;

[RequireComponent(typeof(tk2dSpriteAnimator))]
public class tk2dAnimatedSprite : tk2dSprite
{
    public delegate void AnimationCompleteDelegate(tk2dAnimatedSprite sprite, int clipId);

    public AnimationCompleteDelegate animationCompleteDelegate;

    tk2dSpriteAnimator animator;

    void Awake() => Animator.completedHook = OnClipCompleted;

    public tk2dSpriteAnimator Animator
    {
        get
        {
            if (animator == null) animator = GetComponent<tk2dSpriteAnimator>();
            if (animator == null) animator = gameObject.AddComponent<tk2dSpriteAnimator>();
            return animator;
        }
    }

    void OnClipCompleted(tk2dSpriteAnimationClip clip) =>
        animationCompleteDelegate?.Invoke(this, Animator.Library.clips.IndexOf(clip));

    public tk2dSpriteAnimationClip CurrentClip => Animator.CurrentClip;

    public float ClipTimeSeconds => Animator.ClipTimeSeconds;

    public bool IsPlaying(string name) => Animator.IsPlaying(name);

    public void Play(string name) => Animator.Play(name);

    public void PlayFromFrame(string name, int frame) => Animator.PlayFromFrame(name, frame);

    public void StopAndResetFrame() => Animator.StopAndResetFrame();

    public void UpdateAnimation(float deltaTime) => Animator.UpdateAnimation(deltaTime);
}
