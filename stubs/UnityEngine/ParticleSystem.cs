// Stand-in for UnityEngine.ParticleSystem (Unity engine): no particles are simulated or drawn.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
    }
}
