using UnityEngine;

/// <summary>
/// When attached to a bone on a dead dino this script will trigger a splash
/// effect when the bone (and, by extension, the corpse) impacts with water.
/// 
/// See the RagdollSplash script to see what effect actually gets activated
/// through this script.
/// 
/// Note: This script is necessary because the bone doesn't have a collider
/// that will trigger the water, only the corpse's body does.
/// </summary>
public class RagdollSplashTrigger : MonoBehaviour
{
    private RagdollSplash ragdollSplash;

    void Start()
    {
        // GetComponentInParent also searches this object itself. It may find nothing, and then
        // triggers are ignored.
        ragdollSplash = GetComponentInParent<RagdollSplash>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (ragdollSplash != null)
        {
            // Forwards the hit so the body's single-splash flag also covers hits on this bone.
            ragdollSplash.OnTriggerEnter(other);
        }
    }
}
