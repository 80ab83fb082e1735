/*
 * Plays an emote by starting the particle system on this object, if there is one, and playing the
 * sound at full volume at its position.
 */
using UnityEngine;

public class EmoteEffect : MonoBehaviour
{
    public GameSound sound;
    public float duration;

    private ParticleSystem _particleSystem;
    private ParticleSystem particleSystem
    {
        get
        {
            // The lookup is cached but retried while null, so an object without a ParticleSystem
            // searches again on every Play.
            if (_particleSystem == null)
            {
                _particleSystem = GetComponent<ParticleSystem>();
            }
            return _particleSystem;
        }
    }

    public void Play()
    {
        if (particleSystem != null)
        {
            particleSystem.Play();
        }
        SoundManager.PlaySoundAt(sound, transform.position, 1f);
    }
}
