// Stand-in for UnityEngine.ParticleSystem and its modules: keeps the values, shows no particles (stubs/, see README).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float m_SimulationSpeed = 1f;
        MinMaxGradient m_TrailColor = new MinMaxGradient(Color.white), m_LifetimeColor = new MinMaxGradient(Color.white);
        MinMaxCurve m_RateOverDistance;
        bool m_EmissionEnabled = true;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public TrailModule trails => new TrailModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public struct MinMaxCurve
        {
            public float constant;
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float simulationSpeed { get => ps.m_SimulationSpeed; set => ps.m_SimulationSpeed = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverDistance { get => ps.m_RateOverDistance; set => ps.m_RateOverDistance = value; }
        }

        public struct TrailModule
        {
            readonly ParticleSystem ps;
            internal TrailModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient colorOverTrail { get => ps.m_TrailColor; set => ps.m_TrailColor = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient color { get => ps.m_LifetimeColor; set => ps.m_LifetimeColor = value; }
        }
    }

    /// <summary>
    /// Empty in this stub; Unity's ParticleSystemRenderer has its own settings, such as renderMode,
    /// and none of them exist here.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
    }
}

namespace UnityEngine.ParticleSystemJobs
{
    // The files only import this namespace.
    internal static class NamespacePlaceholder { }
}
