// Stand-in for UnityEngine's ParticleSystem (play state, MainModule, MinMaxGradient, MinMaxCurve) and ParticleSystemRenderer: no particles are simulated.
namespace UnityEngine
{
    public enum ParticleSystemGradientMode { Color = 0 }
    public enum ParticleSystemCurveMode { Constant = 0, TwoConstants = 3 }
    public enum ParticleSystemStopBehavior { StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; colorMin = color; colorMax = color; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; this.constant = constant; constantMin = constant; constantMax = constant; }

            // Longest value the curve reaches; used for the play-time estimate.
            internal float Max => mode == ParticleSystemCurveMode.TwoConstants ? System.Math.Max(constantMin, constantMax) : mode == ParticleSystemCurveMode.Constant ? constant : curveMultiplier;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // A view onto the owning system's settings, like Unity's module structs: copies of it read and write the same system.
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem ps) { m_System = ps; }

            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
        }

        internal MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        internal MinMaxCurve m_StartLifetime = 5f;
        internal float m_Duration = 5f, m_SimulationSpeed = 1f;
        internal bool m_Loop = true, m_PlayOnAwake = true;

        // Play state: running since m_PlayStart, plus m_Elapsed accumulated before a pause.
        internal bool m_Playing, m_Paused;
        internal float m_PlayStart, m_Elapsed;

        public MainModule main => new MainModule(this);

        float elapsed => m_Playing ? m_Elapsed + (Time.time - m_PlayStart) * m_SimulationSpeed : m_Elapsed;

        // A non-looping system stops playing once its duration and the last particle's lifetime have passed.
        public bool isPlaying => m_Playing && (m_Loop || elapsed < m_Duration + m_StartLifetime.Max);

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Targets(withChildren))
            {
                if (ps.m_Playing && ps.isPlaying) continue;
                if (!ps.m_Paused) ps.m_Elapsed = 0f;
                ps.m_Playing = true;
                ps.m_Paused = false;
                ps.m_PlayStart = Time.time;
            }
        }

        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            foreach (var ps in Targets(withChildren))
            {
                if (!ps.m_Playing) continue;
                ps.m_Elapsed = ps.elapsed;
                ps.m_Playing = false;
                ps.m_Paused = true;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        /// <summary>
        /// stopBehavior is ignored and every target is reset at once, with elapsed time back to
        /// zero; in Unity, StopEmitting lets particles already emitted live out their lifetime.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Targets(withChildren)) { ps.m_Playing = false; ps.m_Paused = false; ps.m_Elapsed = 0f; }
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// Clear has an empty body here; Unity's Clear removes every live particle from the system,
        /// and from its children when withChildren is true.
        /// </summary>
        public void Clear(bool withChildren) { }

        ParticleSystem[] Targets(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        internal override void OnEngineEnable()
        {
            if (m_PlayOnAwake) { m_Elapsed = 0f; m_Paused = false; m_Playing = true; m_PlayStart = Time.time; }
        }

        internal override void OnEngineDisable() { m_Playing = false; m_Paused = false; m_Elapsed = 0f; }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
