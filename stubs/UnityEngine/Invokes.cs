// Part of the stand-in engine: MonoBehaviour.Invoke and InvokeRepeating calls waiting for their time on the scaled clock.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Invokes
    {
        sealed class Entry
        {
            public MonoBehaviour owner;
            public string method;
            public float due, rate;
            public bool cancelled;
        }

        static readonly List<Entry> s_entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float time, float rate)
        {
            s_entries.Add(new Entry { owner = owner, method = method, due = Time.time + time, rate = rate });
        }

        internal static void Run()
        {
            foreach (Entry e in s_entries.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.m_destroyed)
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.time + 1e-5f < e.due) continue;
                if (e.rate > 0f) e.due += e.rate;
                else e.cancelled = true;
                // Only a method without parameters can be invoked by name.
                if (Messages.HasParameterless(e.owner, e.method)) Messages.Invoke(e.owner, e.method, null);
                else Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
            s_entries.RemoveAll(e => e.cancelled);
        }

        internal static void Clear() { s_entries.Clear(); }
    }
}
