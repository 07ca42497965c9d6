// Stand-in for the engine's ParticleSystem (UnityEngine): play state and settings; no particles are simulated.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        float m_playStart = -1f;
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float playbackSpeed { get; set; } = 1f;
        public bool enableEmission { get; set; } = true;
        public float emissionRate { get; set; } = 10f;
        public int maxParticles { get; set; } = 1000;
        public int particleCount { get { return 0; } }
        public float time { get { return m_playStart < 0f ? 0f : Time.time - m_playStart; } set { m_playStart = Time.time - value; } }
        public bool isPlaying { get { return m_playStart >= 0f && (loop || time < duration + startLifetime); } }
        public bool isStopped { get { return !isPlaying; } }
        public bool isPaused { get { return false; } }
        public bool IsAlive() { return isPlaying; }
        public bool IsAlive(bool withChildren) { return isPlaying; }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { m_playStart = Time.time; if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.m_playStart = Time.time; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { m_playStart = -1f; if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.m_playStart = -1f; }
        public void Pause() { }
        public void Pause(bool withChildren) { }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
    }
}
