// Stand-in for Unity's UnityEngine.ParticleSystem and its nested module/particle types (plain re-implementation for the host; not Unity's code).
// Data only: settings are kept, Emit adds particles to a list that Simulate ages; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            float m_ConstantMin, m_ConstantMax;
            public MinMaxCurve(float constant) { m_ConstantMin = constant; m_ConstantMax = constant; }
            public float constant { get => m_ConstantMax; set { m_ConstantMin = value; m_ConstantMax = value; } }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            Color m_Color;
            public MinMaxGradient(Color color) { m_Color = color; }
            public Color color { get => m_Color; set => m_Color = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.m_StartSpeed; set => ps.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => ps.m_StartSize; set => ps.m_StartSize = value; }
            public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
        }

        // Only the values that were set override the system's start settings.
        public struct EmitParams
        {
            Vector3 m_Position, m_Velocity; float m_Size, m_Lifetime, m_Rotation;
            internal bool hasPosition, hasVelocity, hasSize, hasLifetime, hasRotation;
            public Vector3 position { get => m_Position; set { m_Position = value; hasPosition = true; } }
            public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; hasVelocity = true; } }
            public float startSize { get => m_Size; set { m_Size = value; hasSize = true; } }
            public float startLifetime { get => m_Lifetime; set { m_Lifetime = value; hasLifetime = true; } }
            public float rotation { get => m_Rotation; set { m_Rotation = value; hasRotation = true; } }
        }

        float m_Duration = 5f;
        bool m_Loop = true;
        MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f;
        MinMaxGradient m_StartColor = Color.white;
        int m_MaxParticles = 1000;
        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f;
        uint m_RandomSeed;

        [NonSerialized] readonly List<Particle> particles = new List<Particle>();
        [NonSerialized] bool m_Playing = true;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        [field: NonSerialized] public float time { get; set; }
        public uint randomSeed { get => m_RandomSeed; set => m_RandomSeed = value; }
        public int particleCount => particles.Count;

        [Obsolete] public float duration => m_Duration;
        [Obsolete] public bool loop { get => m_Loop; set => m_Loop = value; }
        [Obsolete] public float startLifetime { get => m_StartLifetime.constant; set => m_StartLifetime = value; }
        [Obsolete] public float startSpeed { get => m_StartSpeed.constant; set => m_StartSpeed = value; }
        [Obsolete] public Color startColor { get => m_StartColor.color; set => m_StartColor = value; }
        [Obsolete] public int maxParticles { get => m_MaxParticles; set => m_MaxParticles = value; }

        public void Stop() => m_Playing = false;

        public void Emit(int count) => Emit(new EmitParams(), count);
        public void Emit(EmitParams p, int count)
        {
            for (int i = 0; i < count && particles.Count < m_MaxParticles; i++)
            {
                float life = p.hasLifetime ? p.startLifetime : m_StartLifetime.constant;
                // Emitted particles start still unless EmitParams sets a velocity, because
                // startSpeed is never read here; Unity instead launches them at startSpeed along
                // the shape module's direction.
                particles.Add(new Particle
                {
                    position = p.hasPosition ? p.position : transform.position,
                    velocity = p.hasVelocity ? p.velocity : Vector3.zero,
                    startSize = p.hasSize ? p.startSize : m_StartSize.constant,
                    rotation = p.hasRotation ? p.rotation : 0f,
                    startColor = m_StartColor.color,
                    startLifetime = life,
                    remainingLifetime = life
                });
            }
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles.Clear();
            for (int i = 0; i < size && i < buffer.Length; i++) particles.Add(buffer[i]);
        }

        // Moves the system's clock and ages (and moves) its particles; dead ones are removed.
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            // Unlike Unity, Simulate emits nothing here: emission.enabled and rateOverTime are
            // only stored, so the only particles are those added by Emit or SetParticles.
            // withChildren and fixedTimeStep are ignored.
            if (restart) { particles.Clear(); time = 0f; }
            time += t;
            if (time > m_Duration) time = m_Loop && m_Duration > 0f ? time % m_Duration : m_Duration;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.remainingLifetime -= t;
                p.position += p.velocity * t;
                if (p.remainingLifetime <= 0f) particles.RemoveAt(i); else particles[i] = p;
            }
        }
    }
}
