/*
 * Drives an impact effect built on DestroyAfter. Each enable restarts every child particle system
 * and plays the impact sound a frame later unless muted. PreDestroy stops the particles and clears
 * muted and parent. With parentToPlayer set, LateUpdate follows the parent player while it lives
 * and stops the particles once it is gone.
 */
using UnityEngine;
using System.Collections;

public class ImpactEffect : DestroyAfter
{

    [SerializeField]
    private GameObject visual;
    [HideInInspector]
    public NetworkedPlayer parent;
    [SerializeField]
    public bool parentToPlayer;
    private bool playingParticles;

    [HideInInspector]
    public bool muted;
    [SerializeField]
    public GameSound impactSound = GameSound.Menu_Error;

    public float impactVolume = 1.0f;

    private ParticleSystem[] _particleSystems;
    private ParticleSystem[] particleSystems
    {
        get
        {
            // Inactive children are included and the list is cached on first use, so systems on
            // disabled children are also played and stopped.
            if (_particleSystems == null)
            {
                _particleSystems = GetComponentsInChildren<ParticleSystem>(true);
            }
            return _particleSystems;
        }
    }



    public void Impact(bool render)
    {
        if (visual != null)
        {
            visual.SetActive(render);
        }
    }


    void OnEnable()
    {
        foreach (ParticleSystem p in particleSystems)
        {
            p.Play();
        }
        playingParticles = true;

        StartCoroutine(PlaySound());
	}


    IEnumerator PlaySound()
    {
        // Waiting a frame lets the code that enabled the effect set muted first. Muting lasts for
        // one enable only and is cleared right after.
        yield return null;


        if (!muted)
        {
            SoundManager.PlaySoundAt(impactSound, transform.position, impactVolume);
        }
       
        muted = false;
    }


    protected override void PreDestroy()
    {
        muted = false;

        foreach (ParticleSystem p in particleSystems)
        {
            p.Stop();
        }
        playingParticles = false;
        parent = null;

       
    }

    void LateUpdate()
    {
        if (parentToPlayer)
        {
            if (parent != null && parent.IsAlive())
            {
                transform.position = parent.transform.position;                
            }
            else if (playingParticles)
            {
                foreach (ParticleSystem p in particleSystems)
                {
                    p.Stop();
                }
                playingParticles = false;
            }
        }
    }


}
