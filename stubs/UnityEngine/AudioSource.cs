// Stand-in for Unity's AudioSource: keeps what is set and plays nothing; a played clip runs for its length on the
// stand-in clock (unscaled time times pitch: sound ignores timeScale), wrapping when looping. One-shots count as
// playing until their clips end.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        private bool m_Playing, m_Paused;
        private float m_Time;
        private readonly List<float> m_OneShots = new List<float>();

        private AudioClip m_Clip;

        // A new clip stops the old one.
        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (value == m_Clip)
                    return;
                m_Clip = value;
                m_Playing = m_Paused = false;
                m_Time = 0f;
            }
        }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }

        public bool isPlaying
        {
            get { return (m_Playing && !m_Paused) || m_OneShots.Count > 0; }
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = Mathf.Clamp(value, 0f, clip != null ? clip.length : 0f); }
        }

        public int timeSamples
        {
            get { return clip != null ? (int)(m_Time * clip.frequency) : 0; }
            set { time = clip != null ? (float)value / clip.frequency : 0f; }
        }

        // Starts from the time set (0 after a Stop or the clip's end); a playing source starts over.
        public void Play()
        {
            if (m_Playing)
                m_Time = 0f;
            m_Playing = clip != null;
            m_Paused = false;
        }

        public void Stop()
        {
            m_Playing = m_Paused = false;
            m_Time = 0f;
            m_OneShots.Clear();
        }

        public void Pause()
        {
            m_Paused = m_Playing;
        }

        public void UnPause()
        {
            m_Paused = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
                m_OneShots.Add(clip.length);
        }

        private void Advance(float dt)
        {
            float step = dt * Mathf.Abs(pitch);
            for (int i = m_OneShots.Count - 1; i >= 0; i--)
                if ((m_OneShots[i] -= step) <= 0f)
                    m_OneShots.RemoveAt(i);
            if (!m_Playing || m_Paused)
                return;
            float length = clip != null ? clip.length : 0f;
            m_Time += step;
            if (m_Time < length)
                return;
            if (loop && length > 0f)
                m_Time %= length;
            else
                Stop();
        }

        [ModuleInitializer]
        internal static void Register()
        {
            HostLoop.Updating += () =>
            {
                foreach (AudioSource source in FindObjectsOfType<AudioSource>())
                    if (source.enabled)
                        source.Advance(Time.unscaledDeltaTime);
            };
        }
    }
}
