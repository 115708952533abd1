// Stand-in for the step of Unity's physics scene: after each fixed step's FixedUpdates it moves the rigidbodies, then
// finds the overlapping pairs of enabled colliders (world bounds) where one side is a trigger or a moving body, and
// sends OnTriggerEnter/Stay/Exit(Collider) or OnCollisionEnter/Stay/Exit(Collision) to both sides.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class PhysicsContacts
    {
        // A pair of colliders, the same whichever way round; remembers whether it touches as a trigger.
        private readonly struct Pair
        {
            public readonly Collider A, B;
            public readonly bool Trigger;

            public Pair(Collider a, Collider b, bool trigger)
            {
                A = a; B = b; Trigger = trigger;
            }
        }

        private sealed class PairComparer : IEqualityComparer<Pair>
        {
            public bool Equals(Pair p, Pair q)
            {
                return (ReferenceEquals(p.A, q.A) && ReferenceEquals(p.B, q.B)) || (ReferenceEquals(p.A, q.B) && ReferenceEquals(p.B, q.A));
            }

            public int GetHashCode(Pair p)
            {
                return RuntimeHelpers.GetHashCode(p.A) ^ RuntimeHelpers.GetHashCode(p.B);
            }
        }

        private static HashSet<Pair> s_Current = new HashSet<Pair>(new PairComparer());

        [ModuleInitializer]
        internal static void Register()
        {
            HostLoop.FixedStepped += Step;
            HostLoop.Resetting += () => s_Current.Clear();
        }

        private static void Step()
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
                body.Step(Time.fixedDeltaTime);

            // Sweep along x over the colliders sorted by their boxes' left edges.
            List<(Collider c, Bounds b, Rigidbody rb)> live = new List<(Collider, Bounds, Rigidbody)>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled)
                    live.Add((c, c.bounds, c.attachedRigidbody));
            live.Sort((p, q) => p.b.min.x.CompareTo(q.b.min.x));

            HashSet<Pair> now = new HashSet<Pair>(s_Current.Comparer);
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count && live[j].b.min.x <= live[i].b.max.x; j++)
                {
                    var a = live[i];
                    var b = live[j];
                    if (a.c.gameObject == b.c.gameObject || (a.rb != null && a.rb == b.rb) || !a.b.Intersects(b.b))
                        continue;
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    // Solid pairs touch only when a non-kinematic body is in them, as in Unity.
                    if (trigger || (a.rb != null && !a.rb.isKinematic) || (b.rb != null && !b.rb.isKinematic))
                        now.Add(new Pair(a.c, b.c, trigger));
                }
            }

            List<(Pair pair, string phase)> messages = new List<(Pair, string)>();
            foreach (Pair p in now)
                messages.Add((p, s_Current.TryGetValue(p, out Pair old) && old.Trigger == p.Trigger ? "Stay" : "Enter"));
            foreach (Pair p in s_Current)
                if (!now.TryGetValue(p, out Pair still) || still.Trigger != p.Trigger)
                    messages.Insert(0, (p, "Exit"));
            s_Current = now;

            foreach (var m in messages)
            {
                Send(m.pair.A, m.pair.B, m.pair.Trigger, m.phase);
                Send(m.pair.B, m.pair.A, m.pair.Trigger, m.phase);
            }
        }

        // The message goes to the collider's GameObject and, when its rigidbody sits on another one, to that one too;
        // a side destroyed or deactivated meanwhile hears nothing.
        private static void Send(Collider self, Collider other, bool trigger, string phase)
        {
            if (self == null || !self.gameObject.activeInHierarchy)
                return;
            string name = (trigger ? "OnTrigger" : "OnCollision") + phase;
            object arg = trigger ? other : new Collision(other);
            self.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject)
                rb.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
