// Stand-in for LeanTween's LTDescr: one running tween (owner, length, ease and what it drives), set up by chaining.
using System;
using UnityEngine;

public class LTDescr
{
    internal readonly GameObject owner;
    readonly float time;
    readonly Action<float> apply;
    Func<float, float> ease = t => t;
    Action<float> onUpdate;
    float passed;

    internal LTDescr(GameObject owner, float time, Action<LTDescr, float> apply)
    {
        this.owner = owner;
        this.time = time;
        this.apply = t => apply(this, t);
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        this.onUpdate = onUpdate;
        return this;
    }

    public LTDescr setEaseInExpo()
    {
        ease = t => t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
        return this;
    }

    public LTDescr setEaseInCirc()
    {
        ease = t => 1f - MathF.Sqrt(1f - t * t);
        return this;
    }

    public LTDescr setEaseOutCirc()
    {
        ease = t => MathF.Sqrt(1f - (t - 1f) * (t - 1f));
        return this;
    }

    internal void CallUpdate(float value)
    {
        if (onUpdate != null) onUpdate(value);
    }

    // Returns true once the tween has reached its end.
    internal bool Step(float delta)
    {
        passed += delta;
        float t = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
        apply(ease(t));
        return t >= 1f;
    }
}
