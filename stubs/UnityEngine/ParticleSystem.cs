// Stand-in for Unity's ParticleSystem: keeps its modules' values and counts particles on the stand-in clock (emitted
// at the emission rate while playing, each living the start lifetime). A new system plays (play on awake). Draws nothing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        private enum Phase { Playing, Stopped }

        private Phase m_Phase;
        private float m_Time, m_Owed;
        // A copy made by Instantiate starts with no particles of its own.
        [System.NonSerialized] private List<float> m_Ages = new List<float>();

        // Module values (read and written through the module structs).
        internal float m_Duration = 5f;
        internal bool m_Loop = true, m_UnscaledTime, m_Emitting = true;
        internal MinMaxCurve m_StartLifetime = 5f, m_StartSize = 1f, m_Rate = 10f, m_SpeedModifier = 1f;
        internal MinMaxGradient m_StartColor = Color.white;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public bool isPlaying { get { return m_Phase == Phase.Playing; } }
        public bool isStopped { get { return m_Phase == Phase.Stopped && m_Ages.Count == 0; } }
        public float time { get { return m_Time; } }

        public float startLifetime { get { return m_StartLifetime.constant; } set { m_StartLifetime = value; } }
        public float startSize { get { return m_StartSize.constant; } set { m_StartSize = value; } }
        public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }
        public float emissionRate { get { return m_Rate.constant; } set { m_Rate = value; } }
        public bool enableEmission { get { return m_Emitting; } set { m_Emitting = value; } }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.m_Phase != Phase.Playing)
                    ps.m_Time = 0f;
                ps.m_Phase = Phase.Playing;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Phase = Phase.Stopped;
                ps.m_Owed = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                    ps.m_Ages.Clear();
            }
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.m_Phase != Phase.Stopped || ps.m_Ages.Count > 0)
                    return true;
            return false;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        private void Advance()
        {
            float dt = m_UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            List<float> ages = m_Ages;
            for (int i = ages.Count - 1; i >= 0; i--)
                if ((ages[i] += dt) >= m_StartLifetime.constant)
                    ages.RemoveAt(i);
            if (m_Phase != Phase.Playing)
                return;
            m_Time += dt;
            if (m_Emitting && m_StartLifetime.constant > 0f)
            {
                // Particles are added with no cap; Unity stops emitting at maxParticles, which is
                // 1000 by default.
                for (m_Owed += m_Rate.constant * dt; m_Owed >= 1f; m_Owed--)
                    ages.Add(0f);
            }
            if (m_Time >= m_Duration)
            {
                if (m_Loop)
                    m_Time %= m_Duration;
                else
                    Stop(false);
            }
        }

        [ModuleInitializer]
        internal static void Register()
        {
            HostLoop.Updating += () =>
            {
                foreach (ParticleSystem ps in FindObjectsOfType<ParticleSystem>())
                    ps.Advance();
            };
        }
    }
}
