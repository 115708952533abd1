// Stand-in for tk2d's sprite animator: plays its library's clips by name on the stand-in clock (enabled
// animators advance by Time.deltaTime after the frame's updates; a disabled one only by UpdateAnimation),
// shows each frame's sprite, raises frame events, and reports a Once clip's end through AnimationCompleted.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
    [SerializeField] tk2dSpriteAnimation library;
    public int defaultClipId;

    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

    internal Action<tk2dSpriteAnimationClip> completedHook; // the old tk2dAnimatedSprite's delegate

    tk2dSpriteAnimationClip clip;
    tk2dBaseSprite sprite;
    float clipTime, fps;
    bool playing, paused;
    int shownFrame = -1;

    static readonly List<tk2dSpriteAnimator> running = new List<tk2dSpriteAnimator>();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook()
    {
        HostLoop.Updating += () =>
        {
            foreach (tk2dSpriteAnimator a in running.ToArray())
            {
                if (a != null && a.enabled && a.gameObject.activeInHierarchy) a.UpdateAnimation(Time.deltaTime);
            }
        };
        HostLoop.Resetting += running.Clear;
    }

    void OnEnable() => running.Add(this);

    void OnDisable() => running.Remove(this);

    public tk2dSpriteAnimation Library
    {
        get
        {
            if (library == null) library = ScriptableObject.CreateInstance<tk2dSpriteAnimation>();
            return library;
        }
        set => library = value;
    }

    public tk2dBaseSprite Sprite
    {
        get
        {
            if (sprite == null) sprite = GetComponent<tk2dBaseSprite>();
            return sprite;
        }
    }

    public tk2dSpriteAnimationClip CurrentClip => clip;

    public float ClipFps => fps;

    // Length of the current clip in seconds.
    public float ClipTimeSeconds => clip == null || fps <= 0f ? 0f : clip.frames.Length / fps;

    bool Playing => playing && !paused;

    // Frame = time * fps, wrapped by the clip's mode. A Once clip that has ended reads one past its last frame.
    public int CurrentFrame
    {
        get
        {
            if (clip == null) return 0;
            int n = Math.Max(1, clip.frames.Length);
            int f = (int)(clipTime * fps + 1e-4f);
            return clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once ? Math.Min(f, n) : f % n;
        }
    }

    public bool IsPlaying(string name) => Playing && clip != null && clip.name == name;

    public void Play() => Play(clip ?? DefaultClip);

    public void Play(string name) => Play(Library.GetClipByName(name));

    // Playing the clip that is already playing carries on; otherwise the clip starts at its first frame.
    public void Play(tk2dSpriteAnimationClip c)
    {
        if (c == clip && Playing) return;
        PlayFrom(c, 0f);
    }

    public void PlayFrom(float clipStartTime) => PlayFrom(clip ?? DefaultClip, clipStartTime);

    public void PlayFromFrame(string name, int frame)
    {
        tk2dSpriteAnimationClip c = Library.GetClipByName(name);
        PlayFrom(c, Mathf.Clamp(frame, 0, c.frames.Length - 1) / ClipRate(c));
    }

    void PlayFrom(tk2dSpriteAnimationClip c, float time)
    {
        if (c == null) return;
        clip = c;
        fps = ClipRate(c);
        clipTime = time;
        playing = true;
        paused = false;
        shownFrame = -1;
        ShowFrame();
    }

    tk2dSpriteAnimationClip DefaultClip =>
        defaultClipId >= 0 && defaultClipId < Library.clips.Count ? Library.clips[defaultClipId] : null;

    static float ClipRate(tk2dSpriteAnimationClip c) => c.fps > 0f ? c.fps : 30f;

    public void Stop() => playing = false;

    public void Pause() => paused = true;

    public void StopAndResetFrame()
    {
        playing = false;
        clipTime = 0f;
        shownFrame = -1;
        ShowFrame();
    }

    public void SetFrame(int frame)
    {
        if (clip == null) return;
        clipTime = Mathf.Clamp(frame, 0, clip.frames.Length - 1) / fps;
        ShowFrame();
    }

    public void UpdateAnimation(float deltaTime)
    {
        if (!playing || paused || clip == null) return;
        clipTime += deltaTime;
        ShowFrame();
        if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && clipTime * fps >= clip.frames.Length)
        {
            playing = false;
            tk2dSpriteAnimationClip ended = clip;
            AnimationCompleted?.Invoke(this, ended);
            completedHook?.Invoke(ended);
        }
    }

    // Shows the current frame's sprite, raising the event of each newly reached frame that has one.
    void ShowFrame()
    {
        if (clip == null) return;
        int f = Math.Min(CurrentFrame, clip.frames.Length - 1);
        if (f < 0 || f == shownFrame) return;
        shownFrame = f;
        tk2dSpriteAnimationFrame frame = clip.frames[f];
        if (frame == null) return;
        if (frame.spriteCollection != null && Sprite != null) Sprite.SetSprite(frame.spriteCollection, frame.spriteId);
        if (frame.triggerEvent) AnimationEventTriggered?.Invoke(this, clip, f);
    }
}
