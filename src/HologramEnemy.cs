/*
 * Spawns its effect and sound where it stands when it starts. On Hit, it plays the death effect
 * and sound, then deactivates itself instead of being destroyed.
 */
using UnityEngine;

public class HologramEnemy : MonoBehaviour {

    [SerializeField]
    private GameObject spawnEffect;
    [SerializeField]
    private GameObject dieEffect;
    [SerializeField]
    private AudioClip spawnSound;
    [SerializeField]
    private AudioClip dieSound;

	void Start () 
    {
        Instantiate(spawnEffect, transform.position, transform.rotation);
        AudioSource.PlayClipAtPoint(spawnSound, transform.position);

	}

    public void Hit()
    {
        Instantiate(dieEffect, transform.position, transform.rotation);
        AudioSource.PlayClipAtPoint(dieSound, transform.position);

        gameObject.SetActive(false);
    }


}
