using UnityEngine;

/// <summary>
/// A dinosaur's body and stats: the world dinosaur's model, and the copy a rider carries.
/// </summary>
public class BaseDinosaur : MonoBehaviour
{
    public E_NAV_GROUP navGroup = E_NAV_GROUP.HUMAN;
    public float navRadius = 0.6f;
    public float hitboxRadius = 0.63f;
    public float movementMultiplier = 1f;
    public float preferredDistance;
    public float health = 1f;
    public float saddleOffset;
    public Transform saddleTransform;

    public float attackReach;
    public float attackCloseBreadth;
    public float attackFarBreadth;
    public float attackDamage;
    public float attackPeriod;
    public float attackAnimationDelay;
    public float lungeDistance;
    public float lungeSpeed;
    public E_EFFECTTYPE attackImpactEffect;

    private WorldDinosaur worldCounterpart;

    /// <summary>Takes the damage; true when the dino died, with what it did not absorb in rest.</summary>
    public bool Damage(float damage, out float rest)
    {
        // TODO [12] absorb damage into health
        rest = damage;
        return false;
    }

    public bool CanAttack()
    {
        // TODO [12] attack period
        return true;
    }

    public void AnimTransition(NetworkedPlayer.AnimationState state, bool force)
    {
        // TODO [12] rider's animation state to the dino's animator
    }

    public void DoAttackAnimation(bool lunging)
    {
        // TODO [12]
    }

    public void DropRagdoll(Vector3 velocity, Vector3 position, Quaternion rotation)
    {
        // TODO [12]
    }

    public void ToggleColliders(bool on)
    {
        foreach (Collider c in GetComponentsInChildren<Collider>(true))
            c.enabled = on;
    }

    public void SetWorldCounterpart(WorldDinosaur dino)
    {
        worldCounterpart = dino;
    }
}
