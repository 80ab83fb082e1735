using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A bot: a NetworkedPlayer driven by its AIController instead of input. Its owner (the master) walks
/// it on the NavMesh to where the controller sends it, aims at the controller's target and attacks it
/// within reach, and holds the best gun it has ammo for.
/// </summary>
public class AIPlayer : NetworkedPlayer
{
    // Humans nearer than this count as near (co-op bots start fights only then).
    private const float realPeopleDistance = 20f;
    // Seconds without progress toward the destination that count as trouble pathing.
    private const float stuckTime = 2f;
    // Seconds a bot holds fire while it changes guns.
    private const float firingPause = 0.5f;
    // Degrees off its aim within which a bot attacks.
    private const float fireAngle = 20f;

    [HideInInspector] public string fakeName;
    [HideInInspector] public bool nearRealPeople;
    [HideInInspector] public bool spectated;
    [HideInInspector] public float stutterStepMultiplier = 1f;
    public NavMeshAgent navAgent;
    [SerializeField] private AIController controller;

    private string stateString;
    private Vector3 smoothedTarget;
    private float noFireUntil;
    private float lastProgress;

    /// <summary>Only the owner's controller drives the bot; the camera is not the bot's.</summary>
    protected override void Awake()
    {
        modifiedRunSpeed = runSpeed;
        DontDestroyOnLoad(gameObject);
        controller.enabled = photonView.isMine;
        // The owner's shots and swings hurt, as NetworkedPlayer.Create gives the player it makes.
        fireEffect.isAuthority = photonView.isMine;
    }

    protected override void Update()
    {
        if (!photonView.isMine)
        {
            base.Update();
            return;
        }
        TryRegisterAsMyTeammate();
        TryShowTeamSpawn();
        spectated = observerPlayer == this;
        if (!IsAlive())
            return;
        UpdateFootstepSurface(true);
        avgDmg = Mathf.MoveTowards(avgDmg, 0.0f, dmgFalloff * Time.deltaTime);
        UpdateRunSpeed();
        ProcessPlayArea();
        closestSqDistToRealPlayer = MatchManager.Instance().NetworkedPlayers().Where(p => p != null && !(p is AIPlayer) && p.IsAlive())
            .Select(p => Vector3.SqrMagnitude(p.transform.position - transform.position)).DefaultIfEmpty(float.PositiveInfinity).Min();
        nearRealPeople = closestSqDistToRealPlayer <= realPeopleDistance * realPeopleDistance;
        ChooseGun();
        Walk();
        AimAndAttack();
        ProcessHealth();
        PosePlayer();
        AimUpOrDown();
    }

    /// <summary>The agent walks at the player's speed, held while movement is locked or a teammate is in the way.</summary>
    void Walk()
    {
        navAgent.speed = MovementLocked() ? 0f : (ShouldBeAimingStrict() ? WalkSpeed() : RunSpeed()) * SpeedMultiplier() * stutterStepMultiplier;
        stutterStepMultiplier = Mathf.MoveTowards(stutterStepMultiplier, 1f, Time.deltaTime);
        Vector3 way = navAgent.destination - transform.position;
        way.y = 0f;
        if (navAgent.speed <= 0f || way.magnitude <= 1f || navAgent.velocity.sqrMagnitude > 0.01f)
            lastProgress = Time.time;
        Vector3 velocity = navAgent.velocity;
        velocity.y = 0f;
        if (velocity != Vector3.zero && !ShouldBeAiming() && body != null && body.bodyPivot != null && !IsOnDino())
            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, Quaternion.LookRotation(velocity), 7f * Time.deltaTime);
    }

    /// <summary>The aim follows the target smoothly; in reach and on aim the trigger is held, else let go.</summary>
    void AimAndAttack()
    {
        NetworkedPlayer target = controller.target;
        bool attack = false;
        if (target != null && target.IsAlive() && body != null && body.bodyPivot != null)
        {
            if (smoothedTarget == Vector3.zero)
                smoothedTarget = target.transform.position;
            smoothedTarget = Vector3.Lerp(smoothedTarget, target.transform.position, Time.deltaTime / aimSmoothTime);
            Vector3 aim = smoothedTarget - transform.position;
            aim.y = 0f;
            if (aim != Vector3.zero)
            {
                body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, Quaternion.LookRotation(aim), 10f * Time.deltaTime);
                attack = Time.time >= noFireUntil && aim.magnitude <= AttackReach() && Vector3.Angle(body.bodyPivot.forward, aim) <= fireAngle;
            }
        }
        if (attack && fireEffect.CanStart())
            photonView.RPC("StartFireEffect", PhotonTargets.All);
        else if (!attack && fireEffect.IsPlaying())
            photonView.RPC("StopFireEffect", PhotonTargets.All);
    }

    float AttackReach()
    {
        float reach;
        if (IsOnDino())
            return baseDinoObj.attackReach;
        return MeleeDistance(out reach) ? reach : range;
    }

    /// <summary>The heaviest gun with ammo in hand, else the melee weapon (TrySwitchGun's order).</summary>
    void ChooseGun()
    {
        Weapon.Type best = heavyDescriptor != null && heavyAmmo > 0 ? Weapon.Type.HEAVY
            : mediumDescriptor != null && mediumAmmo > 0 ? Weapon.Type.MEDIUM
            : lightDescriptor != null && lightAmmo > 0 ? Weapon.Type.LIGHT : Weapon.Type.MELEE;
        if (currentWeaponDescriptor == null || currentWeaponDescriptor.type != best)
            SwitchToGun(best);
    }

    public void SetStateString(string s)
    {
        stateString = s;
    }

    public bool TargetingDino()
    {
        return controller.TargetingDino();
    }

    public void DoDie()
    {
        if (controller.enabled)
            controller.Die();
        navAgent.enabled = false;
    }

    public void PauseFiring()
    {
        noFireUntil = Time.time + firingPause;
        if (fireEffect.IsPlaying())
            photonView.RPC("StopFireEffect", PhotonTargets.All);
    }

    public void ZeroSmoothedTarget()
    {
        smoothedTarget = Vector3.zero;
    }

    public void SetDestination(Vector3 position)
    {
        if (navAgent.enabled)
            navAgent.SetDestination(position);
    }

    public bool HavingTroublePathing()
    {
        return Time.time > lastProgress + stuckTime;
    }

    public bool NeedsGun()
    {
        return lightDescriptor == null && mediumDescriptor == null && heavyDescriptor == null;
    }

    public bool NeedsGunType(Weapon.Type type)
    {
        switch (type)
        {
            case Weapon.Type.LIGHT:
                return lightDescriptor == null;
            case Weapon.Type.MEDIUM:
                return mediumDescriptor == null;
            case Weapon.Type.HEAVY:
                return heavyDescriptor == null;
        }
        return false;
    }

    public bool NeedsGunFromCrate(CratePickup crate)
    {
        return crate.contents.Any(p => p is WeaponPickup && NeedsGunType(((WeaponPickup)p).GetGunType()));
    }

    public bool IsFiring()
    {
        return fireEffect != null && (fireEffect.IsPlaying() || fireEffect.DoingAttack());
    }

    /// <summary>A pack would not be wasted: at least a heal's worth of health is missing.</summary>
    public bool ShouldHeal()
    {
        return healthPacks > 0 && healthTarget <= maxHealth - ServerSideSettings.CurrentSettings().healAmount;
    }

    /// <summary>The nearest live enemy on the whole map; null if there is none.</summary>
    public NetworkedPlayer GetNearestEnemy()
    {
        return MatchManager.Instance().NetworkedPlayers().Where(p => p != null && p != this && p.IsAlive() && !p.IsTeammate(this))
            .OrderBy(p => Vector3.SqrMagnitude(p.transform.position - transform.position)).FirstOrDefault();
    }

    [PunRPC]
    protected override void HitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, Weapon.Effect weaponEffect)
    {
        base.HitCheck(damage, hitPosition, hitDirection, shooterId, shooterAiPhotonViewId, weaponEffect);
        TellHit(shooterId);
    }

    [PunRPC]
    protected override void MeleeHitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, int effectType, Weapon.Effect weaponEffect)
    {
        base.MeleeHitCheck(damage, hitPosition, hitDirection, shooterId, shooterAiPhotonViewId, effectType, weaponEffect);
        TellHit(shooterId);
    }

    /// <summary>The owner's controller hears who hit the bot (null: nobody it knows).</summary>
    void TellHit(int shooterId)
    {
        if (!photonView.isMine || !IsAlive())
            return;
        PhotonView view = PhotonView.Find(shooterId);
        NetworkedPlayer hitter;
        controller.Hit(view != null && TryGetFromPhotonView(view, out hitter) ? hitter : null);
    }

    public override void InformOfAttackedTeammate(NetworkedPlayer attacker)
    {
        if (controller.enabled)
            controller.TeammateHit(attacker);
    }

    public override void InformOfAttackingTeammate(NetworkedPlayer target)
    {
        if (controller.enabled)
            controller.TeammateAttacking(target);
    }
}
