// Stand-in for Unity's legacy Animation: a state per clip name (a clip it was not given plays as a blank 1 s clip);
// Play starts one from time 0, Stop stops all; playing states advance by scaled time times speed after Update.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                if (!m_States.TryGetValue(name, out AnimationState s))
                    m_States[name] = s = new AnimationState(new AnimationClip { name = name });
                return s;
            }
        }

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            foreach (AnimationState other in m_States.Values)
                other.enabled = false;
            s.enabled = true;
            s.time = 0f;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_States.Values)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        private void Advance(float dt)
        {
            foreach (AnimationState s in m_States.Values)
            {
                if (!s.enabled)
                    continue;
                s.time += dt * s.speed;
                if (s.length > 0f && (s.time >= s.length || s.time < 0f))
                    s.enabled = false;
            }
        }

        [ModuleInitializer]
        internal static void Register()
        {
            HostLoop.Updating += () =>
            {
                foreach (Animation a in FindObjectsOfType<Animation>())
                    if (a.enabled)
                        a.Advance(Time.deltaTime);
            };
        }
    }
}
