using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dinosaur's body and stats, the copy a rider carries. Each kind's body is the Dinosaur prefab
/// with that kind's stats, which ship with the game in Resources/Dinosaurs/KIND.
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

    /// <summary>What is left when it dies: the corpse, which splashes into water.</summary>
    [SerializeField] private GameObject ragdollPrefab;

    private WorldDinosaur worldCounterpart;
    private float nextAttack;

    private static readonly Dictionary<WorldDinosaur.Type, BaseDinosaur> kinds = new Dictionary<WorldDinosaur.Type, BaseDinosaur>();
    private static Transform kindHolder;

    /// <summary>The body of that kind, made once a match (kept out of play); null for a kind without stats.</summary>
    public static BaseDinosaur Prefab(WorldDinosaur.Type type)
    {
        BaseDinosaur prefab;
        if (kinds.TryGetValue(type, out prefab) && prefab != null)
            return prefab;
        TextAsset stats = Resources.Load<TextAsset>("Dinosaurs/" + type);
        if (stats == null)
            return null;
        if (kindHolder == null)
        {
            kindHolder = new GameObject("Dinosaurs").transform;
            kindHolder.gameObject.SetActive(false);
        }
        prefab = Instantiate(Resources.Load<BaseDinosaur>("Dinosaur"), kindHolder);
        prefab.name = type.ToString();
        JsonUtility.FromJsonOverwrite(stats.text, prefab);
        return kinds[type] = prefab;
    }

    private Animator animator
    {
        get { return GetComponentInChildren<Animator>(); }
    }

    /// <summary>Takes the damage; true when the dino died, with what it did not absorb in rest.</summary>
    public bool Damage(float damage, out float rest)
    {
        health -= damage;
        rest = Mathf.Max(0f, -health);
        if (health > 0f)
            return false;
        health = 0f;
        return true;
    }

    /// <summary>At most one attack an attack period.</summary>
    public bool CanAttack()
    {
        if (Time.time < nextAttack)
            return false;
        nextAttack = Time.time + attackPeriod;
        return true;
    }

    /// <summary>The rider's animation state, which the dino's animator names its states after.</summary>
    public void AnimTransition(NetworkedPlayer.AnimationState state, bool force)
    {
        Animator a = animator;
        if (a != null && (force || !a.GetCurrentAnimatorStateInfo(0).IsName(state.ToString())))
            a.CrossFade(state.ToString(), 0.1f);
    }

    public void DoAttackAnimation(bool lunging)
    {
        Animator a = animator;
        if (a != null)
            a.SetTrigger(lunging ? "LungeAttack" : "Attack");
    }

    public void DropRagdoll(Vector3 velocity, Vector3 position, Quaternion rotation)
    {
        GameObject ragdoll = Instantiate(ragdollPrefab, position, rotation);
        foreach (Rigidbody rb in ragdoll.GetComponentsInChildren<Rigidbody>())
            rb.velocity = velocity;
        Destroy(ragdoll, 5f);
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
