// Engine stand-in: particle systems keep their modules' values and play state; no particle is made.
namespace UnityEngine
{
    /// <summary>How a particle curve is given.</summary>
    public enum ParticleSystemCurveMode
    {
        Constant = 0
    }

    /// <summary>A particle emitter: values and play state are kept, nothing is simulated.</summary>
    public class ParticleSystem : Component
    {
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTimeCurve = 10f;
        private MinMaxCurve startLifetimeCurve = 5f;
        private SkinnedMeshRenderer shapeSkinnedMeshRenderer;
        [System.NonSerialized] private bool playing;
        [System.NonSerialized] private bool stopped = true;

        public bool playOnAwake { get; set; } = true;
        public float duration { get; set; } = 5f;
        public float startDelay { get; set; }

        /// <summary>Start lifetime of new particles (the main module's constant).</summary>
        public float startLifetime
        {
            get { return startLifetimeCurve.constant; }
        }

        /// <summary>The emission module's enabled flag.</summary>
        public bool enableEmission
        {
            get { return emissionEnabled; }
            set { emissionEnabled = value; }
        }

        public bool isPlaying
        {
            get { return playing; }
        }

        public bool isStopped
        {
            get { return stopped; }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        public void Play()
        {
            playing = true;
            stopped = false;
        }

        public void Stop()
        {
            playing = false;
            stopped = true;
        }

        /// <summary>Removes all particles; there are none.</summary>
        public void Clear()
        {
        }

        /// <summary>Fast-forwards the system by t seconds and pauses it.</summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            Simulate(t, withChildren, restart, true);
        }

        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            playing = false;
            stopped = false;
        }

        /// <summary>A curve or constant of a particle module.</summary>
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMax = constant;
            }

            public ParticleSystemCurveMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            /// <summary>The constant value (the same as constantMax, as in the engine).</summary>
            public float constant
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public float constantMax
            {
                get { return m_ConstantMax; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        /// <summary>View of the system's emission settings; writes go to the system.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.rateOverTimeCurve; }
                set { system.rateOverTimeCurve = value; }
            }
        }

        /// <summary>View of the system's main settings; writes go to the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startLifetime
            {
                get { return system.startLifetimeCurve; }
                set { system.startLifetimeCurve = value; }
            }
        }

        /// <summary>View of the system's emitter shape; writes go to the system.</summary>
        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public SkinnedMeshRenderer skinnedMeshRenderer
            {
                get { return system.shapeSkinnedMeshRenderer; }
                set { system.shapeSkinnedMeshRenderer = value; }
            }
        }
    }
}
