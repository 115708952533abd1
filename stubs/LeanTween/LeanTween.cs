// Stand-in for LeanTween: value and local-move tweens tied to a GameObject, advanced each frame on the scaled clock
// (after Update) until they end, the GameObject is destroyed or cancel(GameObject) drops them.
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook()
    {
        HostLoop.Updating += Advance;
        HostLoop.Resetting += tweens.Clear;
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(new LTDescr(gameObject, time, (d, t) => d.CallUpdate(from + (to - from) * t)));
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform tr = gameObject.transform;
        Vector3 from = tr.localPosition;
        return Add(new LTDescr(gameObject, time, (d, t) => tr.localPosition = from + (to - from) * t));
    }

    public static void cancel(GameObject gameObject)
    {
        tweens.RemoveAll(d => d.owner == gameObject);
    }

    static LTDescr Add(LTDescr d)
    {
        tweens.Add(d);
        return d;
    }

    static void Advance()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (!tweens.Contains(d)) continue;
            if (d.owner == null || d.Step(Time.deltaTime)) tweens.Remove(d);
        }
    }
}
