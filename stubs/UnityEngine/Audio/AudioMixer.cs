// Stand-in for Unity's AudioMixer: keeps its exposed parameters by name and the snapshot it last moved to.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        // Host API: the snapshot last transitioned to.
        public AudioMixerSnapshot HostSnapshot { get; internal set; }

        public bool SetFloat(string name, float value)
        {
            m_Values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Values.TryGetValue(name, out value);
        }
    }
}
