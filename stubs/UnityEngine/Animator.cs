// Stand-in for Unity's Animator: keeps its parameters (by name and by StringToHash id) and the current state of its
// controller's one layer; after Update it takes the controller's transitions, tells the states' StateMachineBehaviours
// when their state is entered or left, and advances the state's time by scaled time times speed (normalizedTime counts on past 1, as Unity's does).
// Play queues a state for the next update, as Unity does.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using State = UnityEngine.RuntimeAnimatorController.State;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        internal const string BaseLayer = "Base Layer.";
        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        private static uint[] s_Crc;

        // Per-animator data; a copy made by Instantiate gets its own on first use.
        private sealed class Data
        {
            public int owner;
            public readonly Dictionary<int, float> values = new Dictionary<int, float>();
            public readonly HashSet<int> triggers = new HashSet<int>();
            public readonly Dictionary<int, State> ownStates = new Dictionary<int, State>();
            public readonly Dictionary<StateMachineBehaviour, StateMachineBehaviour> copies = new Dictionary<StateMachineBehaviour, StateMachineBehaviour>();
        }

        private Data m_Data;
        private State m_State, m_Pending;
        private float m_Time, m_PendingTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        private Data D
        {
            get
            {
                if (m_Data == null || m_Data.owner != GetInstanceID())
                {
                    Data copy = new Data { owner = GetInstanceID() };
                    if (m_Data != null)
                        foreach (KeyValuePair<int, float> kv in m_Data.values)
                            copy.values[kv.Key] = kv.Value;
                    m_Data = copy;
                }
                return m_Data;
            }
        }

        public static int StringToHash(string name)
        {
            if (s_Crc == null)
            {
                s_Crc = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    s_Crc[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
                crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int hash = (int)~crc;
            s_Names[hash] = name;
            return hash;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        /// <summary>
        /// Any id is stored here, bools and floats sharing one table. Unity instead leaves a name
        /// that is not one of the controller's parameters unset and logs a warning.
        /// </summary>
        public void SetBool(int id, bool value) { D.values[id] = value ? 1f : 0f; }
        public bool GetBool(int id) { return D.values.TryGetValue(id, out float v) && v != 0f; }
        public void SetFloat(string name, float value) { D.values[StringToHash(name)] = value; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { D.triggers.Add(id); }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName), -1, float.NegativeInfinity);
        }

        // A state the controller does not have becomes a state of this animator with a 1 s clip, if its name was ever
        // hashed; an unknown hash is not found, and nothing happens.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // The layer argument is ignored, since this stub has one layer. Unity plays on the
            // layer given, or on the first layer that has the state when the layer is -1.
            State s = FindState(stateNameHash);
            if (s == null)
                return;
            m_Pending = s;
            m_PendingTime = normalizedTime;
        }

        // Playback of recorded frames is not used, so there is no playback to leave.
        public void StopPlayback()
        {
        }

        /// <summary>
        /// The layerIndex is ignored, and every index reads the one layer
        /// (GetCurrentAnimatorClipInfo below does the same). Unity reads the layer that was asked
        /// for.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (m_State == null)
                return default(AnimatorStateInfo);
            float length = m_State.clip.length;
            return new AnimatorStateInfo(StringToHash(m_State.name), StringToHash(BaseLayer + m_State.name), length,
                length > 0f ? m_Time / length : 0f, m_State.clip.isLooping);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return m_State == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(m_State.clip) };
        }

        private State FindState(int hash)
        {
            State s = runtimeAnimatorController != null ? runtimeAnimatorController.Find(hash) : null;
            if (s != null || !s_Names.TryGetValue(hash, out string name))
                return s;
            if (name.StartsWith(BaseLayer))
                name = name.Substring(BaseLayer.Length);
            if (!D.ownStates.TryGetValue(StringToHash(name), out s))
                D.ownStates[StringToHash(name)] = s = new State { name = name, clip = new AnimationClip { name = name } };
            return s;
        }

        private bool Met(string condition)
        {
            if (condition == null)
                return m_State.clip.length <= 0f || m_Time >= m_State.clip.length;
            int id = StringToHash(condition);
            return D.triggers.Remove(id) || GetBool(id);
        }

        private IEnumerable<StateMachineBehaviour> Behaviours()
        {
            if (runtimeAnimatorController == null)
                yield break;
            foreach ((string state, StateMachineBehaviour b) in runtimeAnimatorController.m_Behaviours.ToArray())
            {
                if (state != null && state != m_State.name)
                    continue;
                if (b.GetType().IsDefined(typeof(SharedBetweenAnimatorsAttribute), true))
                {
                    yield return b;
                    continue;
                }
                if (!D.copies.TryGetValue(b, out StateMachineBehaviour copy))
                    D.copies[b] = copy = Instantiate(b);
                yield return copy;
            }
        }

        private void Enter(State s, float normalizedTime)
        {
            if (m_State != null)
                foreach (StateMachineBehaviour b in Behaviours())
                    b.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
            m_State = s;
            m_Time = s.clip.length * Math.Max(0f, normalizedTime);
            foreach (StateMachineBehaviour b in Behaviours())
                b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
        }

        private void Advance(float dt)
        {
            RuntimeAnimatorController c = runtimeAnimatorController;
            if (m_State == null && m_Pending == null && c != null && c.m_States.Count > 0)
                Enter(c.m_States[0], 0f);
            if (m_Pending != null)
            {
                // The current state played again only jumps to the time given.
                State s = m_Pending;
                m_Pending = null;
                if (s != m_State)
                    Enter(s, float.IsNegativeInfinity(m_PendingTime) ? 0f : m_PendingTime);
                else if (!float.IsNegativeInfinity(m_PendingTime))
                    m_Time = s.clip.length * m_PendingTime;
            }
            else if (c != null && m_State != null)
            {
                foreach ((string from, string condition, string to) in c.m_Transitions)
                {
                    State target = c.Find(StringToHash(to));
                    if ((from == null || from == m_State.name) && target != null && Met(condition))
                    {
                        // The switch is instant, unlike Unity, where a transition with a duration
                        // blends the two states over that time.
                        Enter(target, 0f);
                        break;
                    }
                }
            }
            if (m_State == null)
                return;
            m_Time += dt * speed;
        }

        [ModuleInitializer]
        internal static void Register()
        {
            HostLoop.Updating += () =>
            {
                foreach (Animator a in FindObjectsOfType<Animator>())
                    if (a.enabled)
                        a.Advance(Time.deltaTime);
            };
        }
    }
}
