// Stand-in for tk2d's animation clip: named frames played at fps with a wrap mode.
using System;

[Serializable]
public class tk2dSpriteAnimationClip
{
    public enum WrapMode { Loop, Once }

    public string name;
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    public WrapMode wrapMode = WrapMode.Loop;

    // A clip whose art is missing: one blank frame, played once.
    internal static tk2dSpriteAnimationClip Blank(string name) => new tk2dSpriteAnimationClip
    {
        name = name,
        frames = new[] { new tk2dSpriteAnimationFrame() },
        wrapMode = WrapMode.Once
    };
}

// One frame of a clip: the sprite it shows, and the event it raises when reached.
[Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
    public bool triggerEvent;
}
