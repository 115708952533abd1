// Stand-in for tk2d's animation library: its clips by name and id. A clip the library lacks is added as a
// blank one-frame clip that keeps the asked name.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimation : ScriptableObject
{
    public List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();

    internal int GetClipIdByName(string name)
    {
        int id = clips.FindIndex(c => c != null && c.name == name);
        if (id >= 0) return id;
        clips.Add(tk2dSpriteAnimationClip.Blank(name));
        return clips.Count - 1;
    }

    internal tk2dSpriteAnimationClip GetClipByName(string name) => clips[GetClipIdByName(name)];
}
