using UnityEngine;

/// <summary>
/// This script will trigger a splash effect when a ragdoll impacts with water.
/// 
/// See the RagdollSplashTrigger to see how this is used.
/// </summary>
public class RagdollSplash : MonoBehaviour
{
    [SerializeField]
    private GameObject splashEffect;

    private bool splashed = false;

    public void OnTriggerEnter(Collider other)
    {
        if (splashed)
            return;

        // NameToLayer returns -1 when no "Water" layer exists, and then no collision ever matches.
        if (other.gameObject.layer == LayerMask.NameToLayer("Water"))
        {
            if (PlayAreaWall.ArCullTest(transform.position))
            {
                GameObject splash = Instantiate(splashEffect, transform.position, Quaternion.identity);
                // The spawned effect is removed after 3 s.
                Destroy(splash, 3f);
            }

            // The flag is set even when the effect is culled, so each corpse plays at most one
            // splash sound.
            splashed = true;
            SoundManager.PlaySoundAt(GameSound.Gameplay_Water_Splash, transform.position, 1f);
        }
    }
}
