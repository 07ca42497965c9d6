// Stand-in for the engine's ParticleSystem (UnityEngine): no particles are simulated, so playing and stopping change nothing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public void Play() { }
        public void Play(bool withChildren) { }
        public void Stop() { }
        public void Stop(bool withChildren) { }
        public void Clear() { }
        public void Clear(bool withChildren) { }
    }
}
