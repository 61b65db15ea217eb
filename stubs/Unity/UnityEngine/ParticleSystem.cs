// Stand-in for Unity's ParticleSystem and the legacy ParticleEmitter (UnityEngine): no particles; a system keeps
// its simulation speed (playbackSpeed is the old name for main.simulationSpeed).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private float _simulationSpeed = 1f;

        public MainModule main => new MainModule(this);

        public float playbackSpeed
        {
            get { return _simulationSpeed; }
            set { _simulationSpeed = value; }
        }

        public void Play() { }
        public void Stop() { }
        public void Clear() { }

        /// <summary>A view onto its system: what is set on a copy is set on the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal MainModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public float simulationSpeed
            {
                get { return m_ParticleSystem._simulationSpeed; }
                set { m_ParticleSystem._simulationSpeed = value; }
            }
        }
    }

    public class ParticleEmitter : Component
    {
        public bool enabled { get; set; } = true;
    }
}
