// Stand-in for Unity's ParticleSystem modules and value types: each module reads and writes its system's values.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public partial struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            /// <summary>
            /// Setting the duration here always takes effect, even while the system plays; Unity
            /// rejects that with an error.
            /// </summary>
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public bool useUnscaledTime { get { return m_System.m_UnscaledTime; } set { m_System.m_UnscaledTime = value; } }
        }

        public partial struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_Emitting; } set { m_System.m_Emitting = value; } }
            public MinMaxCurve rateOverTime { get { return m_System.m_Rate; } set { m_System.m_Rate = value; } }

            // For a constant rate the multiplier is the rate itself.
            public float rateOverTimeMultiplier { get { return m_System.m_Rate.constant; } set { m_System.m_Rate = value; } }
        }

        public partial struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal VelocityOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve speedModifier { get { return m_System.m_SpeedModifier; } set { m_System.m_SpeedModifier = value; } }
        }

        public partial struct MinMaxCurve
        {
            /// <summary>
            /// Only the constant mode exists here; Unity's MinMaxCurve also has curve and
            /// random-between modes.
            /// </summary>
            private MinMaxCurve(float constant) { this.constant = constant; }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // One colour, or two to pick between; a new one is white.
        public partial struct MinMaxGradient
        {
            private readonly bool m_Set;
            private readonly Color m_Min, m_Max;

            private MinMaxGradient(Color color) : this(color, color) { }

            public MinMaxGradient(Color min, Color max)
            {
                m_Set = true;
                m_Min = min;
                m_Max = max;
            }

            internal Color color { get { return m_Set ? m_Max : Color.white; } }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }
}
