// Stand-in for iTween's calls the game makes: FadeTo runs the alpha of the colour of every renderer's material
// under a GameObject to a value over a time on the scaled clock (a new fade on the same GameObject replaces the
// old one); LookUpdate turns a GameObject a step toward looking at a point, taking about `time` seconds to face it.
using System.Collections.Generic;
using UnityEngine;

public static class iTween
{
    class Fade
    {
        public GameObject target;
        public Material[] materials;
        public float[] from;
        public float to, time, passed;
    }

    static readonly List<Fade> fades = new List<Fade>();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook()
    {
        HostLoop.Updating += Advance;
        HostLoop.Resetting += fades.Clear;
    }

    public static void FadeTo(GameObject target, float alpha, float time)
    {
        fades.RemoveAll(f => f.target == target);
        Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
        Fade fade = new Fade { target = target, to = alpha, time = time };
        fade.materials = new Material[renderers.Length];
        fade.from = new float[renderers.Length];
        for (int i = 0; i < renderers.Length; i++)
        {
            fade.materials[i] = renderers[i].material;
            fade.from[i] = fade.materials[i].color.a;
        }
        fades.Add(fade);
    }

    public static void LookUpdate(GameObject target, Vector3 looktarget, float time)
    {
        Transform tr = target.transform;
        Vector3 dir = looktarget - tr.position;
        if (dir == Vector3.zero) return;
        float step = time > 0f ? Mathf.Clamp01(Time.deltaTime / time) : 1f;
        tr.rotation = Quaternion.Slerp(tr.rotation, Quaternion.LookRotation(dir), step);
    }

    static void Advance()
    {
        foreach (Fade f in fades.ToArray())
        {
            if (f.target == null)
            {
                fades.Remove(f);
                continue;
            }
            f.passed += Time.deltaTime;
            float t = f.time > 0f ? Mathf.Clamp01(f.passed / f.time) : 1f;
            for (int i = 0; i < f.materials.Length; i++)
            {
                if (f.materials[i] == null) continue;
                Color c = f.materials[i].color;
                c.a = f.from[i] + (f.to - f.from[i]) * t;
                f.materials[i].color = c;
            }
            if (t >= 1f) fades.Remove(f);
        }
    }
}
