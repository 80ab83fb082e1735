// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener: nothing is heard, but playback
// keeps its state on the unscaled clock (a clip plays for its length unless it loops). A clip the
// project has no sound for is one second of silence.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get { return 1f; } }
    }

    public static class AudioListener
    {
        static AudioListener() { Engine.Hook(Engine.Phase.Reset, () => volume = 1f); }

        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        bool playing;
        float started, oneShotsEnd = float.MinValue;

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get
            {
                if (!playing || clip == null) return 0f;
                float t = Time.unscaledTime - started;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
        }

        public bool isPlaying
        {
            get { return (playing && clip != null && (loop || Time.unscaledTime - started < clip.length)) || Time.unscaledTime < oneShotsEnd; }
        }

        public void Play()
        {
            playing = true;
            started = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
            oneShotsEnd = float.MinValue;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) oneShotsEnd = Mathf.Max(oneShotsEnd, Time.unscaledTime + clip.length);
        }

        /// <summary>A new object "One shot audio" at the position plays the clip and is destroyed when it ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip != null ? clip.length * Mathf.Max(Time.timeScale, 0.01f) : 0f);
        }
    }
}
