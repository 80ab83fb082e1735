// Stand-in for UnityEngine.ParticleSystem: no particle is simulated or drawn; it keeps whether it
// plays, and Play, Stop and Clear act on the systems of its children too, as Unity's do by default.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing;
        float duration = 5f;

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float duration { get { return system.duration; } set { system.duration = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }

        public bool isPlaying { get { return playing; } }

        public void Play() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = true; }

        public void Stop() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = false; }

        /// <summary>Removes the particles alive: there are none to remove.</summary>
        public void Clear() { }
    }
}
