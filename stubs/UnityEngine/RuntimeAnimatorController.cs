// Stand-in for Unity's RuntimeAnimatorController: the states, transitions and state behaviours an Animator runs.
// Controller assets are not loaded here, so the host builds one with the Host* methods (one layer).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public string name;
            public AnimationClip clip;
        }

        internal readonly List<State> m_States = new List<State>();
        internal readonly List<(string from, string condition, string to)> m_Transitions = new List<(string, string, string)>();
        internal readonly List<(string state, StateMachineBehaviour behaviour)> m_Behaviours = new List<(string, StateMachineBehaviour)>();

        // The first state added is the entry state. A clip of the given length is made for it.
        public void HostAddState(string name, float length = 1f)
        {
            m_States.Add(new State { name = name, clip = new AnimationClip { name = name, length = length } });
        }

        // from null: from any state. condition: a trigger (consumed) or bool parameter that must be set; null: when the
        // state has played once through (its exit time).
        public void HostAddTransition(string from, string condition, string to)
        {
            m_Transitions.Add((from, condition, to));
        }

        // state null: on every state of the layer.
        public void HostAddBehaviour(string state, StateMachineBehaviour behaviour)
        {
            m_Behaviours.Add((state, behaviour));
        }

        internal State Find(int hash)
        {
            foreach (State s in m_States)
                if (Animator.StringToHash(s.name) == hash || Animator.StringToHash(Animator.BaseLayer + s.name) == hash)
                    return s;
            return null;
        }
    }
}
