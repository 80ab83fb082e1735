using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A bot: a NetworkedPlayer driven by its AIController instead of input.
/// </summary>
public class AIPlayer : NetworkedPlayer
{
    [HideInInspector] public string fakeName;
    [HideInInspector] public bool nearRealPeople;
    [HideInInspector] public bool spectated;
    [HideInInspector] public float stutterStepMultiplier = 1f;
    public NavMeshAgent navAgent;
    [SerializeField] private AIController controller;

    private string stateString;

    public void SetStateString(string s)
    {
        stateString = s;
    }

    public bool TargetingDino()
    {
        return controller != null && controller.TargetingDino();
    }

    public void DoDie()
    {
        // TODO [14] tell the controller
    }

    public void PauseFiring()
    {
        // TODO [14]
    }

    public void ZeroSmoothedTarget()
    {
        // TODO [14]
    }

    public void SetDestination(Vector3 position)
    {
        // TODO [14] walk there on the NavMesh
    }

    public bool HavingTroublePathing()
    {
        // TODO [14]
        return false;
    }

    public bool NeedsGun()
    {
        // TODO [14] no ranged gun
        return false;
    }

    public bool NeedsGunType(Weapon.Type type)
    {
        // TODO [14]
        return false;
    }

    public bool NeedsGunFromCrate(CratePickup crate)
    {
        // TODO [14]
        return false;
    }

    public bool IsFiring()
    {
        // TODO [14]
        return false;
    }

    public bool ShouldHeal()
    {
        // TODO [14]
        return false;
    }

    public NetworkedPlayer GetNearestEnemy()
    {
        // TODO [14] nearest live non-teammate, map-wide
        return null;
    }
}
