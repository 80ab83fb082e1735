/*
 * Drives a bot player with a finite-state machine: each state, on entry, attaches coroutine jobs
 * that steer the AIPlayer, scan nearby colliders for enemies and pickups, and switch the machine
 * to another state when their conditions hold. Outside calls (Hit, TeammateHit, TeammateAttacking,
 * Berzerk, Die) and the jobs all read and write the same fields: the current target, the target
 * pickup, returnState, recent hit times, and the flee and dino timers. Within the class the target
 * changes only through SetTarget, which limits how often it can switch and reports new targets to
 * the master client over Photon. Heal and loot states leave through returnState, so callers set it
 * before switching into them. Per-bot traits such as the flee threshold and looting appetite are
 * rolled in OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Photon;
using System;

public class AIController : SimpleFSM
{           
    /// <summary>
    /// The AIPlayer this controller steers; nearly every job and callback checks it for null and
    /// does nothing or stops when it is missing.
    /// </summary>
    [SerializeField] private AIPlayer aiPlayer;
    /// <summary>
    /// Layers that the enemy scans (WatchForTargets, WarpathTargets, AntiPosse, Flee) pass to their
    /// sphere overlap queries.
    /// </summary>
    [SerializeField] private LayerMask targetMask;
    /// <summary>
    /// Layers searched by LookForPickups when it scans for nearby pickups.
    /// </summary>
    [SerializeField] private LayerMask pickupsMask;
    [SerializeField] private Text debugText;

    /// <summary>
    /// Current enemy; every shown write goes through SetTarget so the switch window and reporting
    /// stay consistent.
    /// </summary>
    [HideInInspector] public NetworkedPlayer target;
    /// <summary>
    /// Pickup chosen by LookForPickups and walked to by Loot; Loot sets it back to null when the
    /// pickup vanishes or the bot mounts a dino.
    /// </summary>
    [HideInInspector] public IWorldPickup targetPickup;
    [HideInInspector] public Vector2 fireDirection = Vector2.zero;

    protected State idleState = new State("idle");
    protected State wanderState = new State("wander");
    protected State attackState = new State("attacking");
    protected State retreatState = new State("retreating");
    protected State fleeState = new State("fleeing");
    protected State lootState = new State("looting");
    protected State deadState = new State("dead");
    protected State healState = new State("healing");
    protected State lootGunState = new State("looting gun");
    protected State centerState = new State("centering");
    protected State postLootState = new State("post looting");
    protected State pushState = new State("pushing");
    protected State berzerkState = new State("berzerking");
    protected State warpathState = new State("warpath");
    protected State lockedState = new State("locked");

    /// <summary>
    /// Time of the last counted hit; with lastShootTime it feeds the five second idle check in
    /// KeepPreferredDistance and CloseDistance.
    /// </summary>
    private float lastHit = 0;
    /// <summary>
    /// Time of the last accepted target switch; SetTarget refuses unforced switches until three
    /// seconds after it.
    /// </summary>
    private float lastTargetChange = 0;
    /// <summary>
    /// Randomized 3 to 8 unit standoff distance, rerolled on each accepted target switch and used
    /// for ranged spacing in KeepPreferredDistance.
    /// </summary>
    private float preferredDistance = 0;
    /// <summary>
    /// Ring buffer of the last ten hit times; unused slots hold 0, so they count as recent only
    /// while Time.time itself is inside the recent window.
    /// </summary>
    private float[] recentHitTimes = new float[10];
    private int hitTimeIndex = 0;
    private bool doesFlee = false;
    private bool doesRetreat = false;
    /// <summary>
    /// Window in seconds, rolled between 1.5 and 3, within which a hit counts as recent for the
    /// retreat check in Hit.
    /// </summary>
    private float definitionOfRecent = 0;
    /// <summary>
    /// Fraction of maxHealth, rolled between 0.3 and 0.6, below which the bot considers fleeing;
    /// Flee keeps running only while health stays at or under it.
    /// </summary>
    private float fleeThreshold = 0;
    private float lastShootTime = 0;
    /// <summary>
    /// State that heal and loot states go back to when they finish; set by HealIfNecessary and
    /// LookForPickups just before they switch.
    /// </summary>
    private State returnState;
    private bool conservativeZonePlayer = false;
    private float lootiness = 0;
    /// <summary>
    /// Earliest time another flee may start; while Time.time is below it, flee conditions lead to
    /// retreat instead.
    /// </summary>
    private float nextFlee = 0;
    /// <summary>
    /// Last target sent to the master client, so the same target is not reported twice in a row.
    /// </summary>
    private NetworkedPlayer lastReportedTarget;
    /// <summary>
    /// True while Loot is in its stop and pick-up sequence; the loot state's enemy callback ignores
    /// enemies during that time.
    /// </summary>
    private bool pickingUp = false;
    /// <summary>
    /// Time until which LookForPickups skips dinosaurs, set ten seconds ahead after DinoDismount
    /// forces a dismount.
    /// </summary>
    private float noDinosUntil = 0;
    /// <summary>
    /// Coin flip rerolled by DinoDesire; when false, gun searches skip dinosaurs.
    /// </summary>
    private bool wantsDino = false;

    public AIController() {}

    /// <summary>
    /// Preallocated result buffers for the non-allocating overlap queries, ten colliders each, so
    /// colliders beyond ten in one query are dropped. Each buffer is filled and read within one
    /// coroutine step with no yield in between, so WarpathTargets and WatchForTargets can share
    /// one.
    /// </summary>
    private Collider[] colliderArray_antiPosse = new Collider[10];
    private Collider[] colliderArray_lookForPickups = new Collider[10];
    private Collider[] colliderArray_flee = new Collider[10];
    private Collider[] colliderArray_watchForTargets = new Collider[10];

    /// <summary>
    /// Clears the jobs attached to the current state; does nothing when no state is set yet.
    /// </summary>
    public void KillAllJobs() {
        if (state != null) {
            state.ClearJobs();
        }
    }

    /// <summary>
    /// Changes the target under three rules. Asking for the current target returns at once. Null
    /// always clears, and resets the reported target so the next one is reported again. A non-null
    /// target is taken only when forced or more than three seconds after the last switch; e.g. a
    /// switch at 10.0 blocks unforced switches until after 13.0. An accepted target rerolls
    /// preferredDistance and, if report is set and the target differs from the last one reported,
    /// sends ReportTarget to the master client with both view IDs.
    /// </summary>
    private void SetTarget(NetworkedPlayer target, bool force = false, bool report = true) {
        if (this.target == target) return;

        if (target == null) {
            this.target = null;
            lastReportedTarget = null;
        }
        else if (force || Time.time > lastTargetChange+3) {
            this.target = target;

            lastTargetChange = Time.time;
            preferredDistance = UnityEngine.Random.Range(3f,8f);

            //only report on change
            if (report) {
                if (target != lastReportedTarget) {
                    if (aiPlayer != null && aiPlayer.photonView != null && target != null && target.photonView != null) {
                        MatchManager.Instance().photonView.RPC("ReportTarget", PhotonNetwork.masterClient, new object[] { aiPlayer.photonView.viewID, target.photonView.viewID });
                        lastReportedTarget = target;
                    }
                }
            }
        }

        // Runs after every call that asked for a different target, including a refused switch
        // inside the three second window.
        if (aiPlayer != null) {
            aiPlayer.ZeroSmoothedTarget();
        }
    }
    /// <summary>
    /// Clears the target through SetTarget so the reported target is reset too.
    /// </summary>
    private void ClearTarget() {
        SetTarget(null);
    }

    /// <summary>
    /// Starts each enable in the idle state and rolls this bot's traits: the recent-hit window, the
    /// flee threshold, a coin flip for conservativeZonePlayer, which Wander passes to the wander
    /// loop, and a lootiness from 0 to 1 that LookForPickups passes to IsPickupWorthwhile.
    /// </summary>
    void OnEnable() {
        state = idleState;

        doesRetreat = true;
        doesFlee = true;
        definitionOfRecent = UnityEngine.Random.Range(1.5f, 3.0f);
        fleeThreshold = UnityEngine.Random.Range(0.3f, 0.6f);
        conservativeZonePlayer = (UnityEngine.Random.Range(0,2) != 0);
        lootiness = UnityEngine.Random.value;
    }

    /// <summary>
    /// Reacts to taking damage: records the hit, may retarget the hitter and may move the bot into
    /// retreat, flee or attack. Teammate hits are ignored and leave lastHit unchanged.
    /// </summary>
    public void Hit(NetworkedPlayer hitter) {
        if (aiPlayer == null) return;

        //hits from teammates don't anger
        if (hitter != null && aiPlayer.IsTeammate(hitter)) {
            return;
        }

        // Writes into the ring buffer and wraps the index; e.g. with ten slots, index 9 becomes
        // (9+1)%10 = 0, overwriting the oldest time.
        recentHitTimes[hitTimeIndex] = Time.time;
        hitTimeIndex = (hitTimeIndex+1)%(recentHitTimes.Length);

        // Flee, heal, push and gun-looting states are left alone, so a hit does not interrupt
        // them; the hit time is still recorded.
        if (!(state == fleeState || state == healState || state == pushState || state == lootGunState)) {

            // Not forced, so the hitter becomes the target only if the 3 second switch window
            // allows it; the hit is not reported to the host. A hit from nobody it knows keeps the
            // target.
            if (hitter != null) SetTarget(hitter, false, false);

            //retreat when hurt
            if (aiPlayer.health < aiPlayer.maxHealth && aiPlayer.NeedsGun()) {
                state = retreatState;
            }

            // Flee needs health below fleeThreshold of max and a hitter with at least twice the
            // bot's health. E.g. max 100 and threshold 0.5 give a 50 limit; at 20 health, a hitter
            // at 40 qualifies. Without a gun need or during the nextFlee cooldown it retreats
            // instead of fleeing.
            if (doesFlee && aiPlayer.health < fleeThreshold*aiPlayer.maxHealth && hitter != null && hitter.health >= aiPlayer.health*2) {
                //let enemies come to you, it often gives you time
                if (Time.time < nextFlee || !aiPlayer.NeedsGun()) {
                    state = retreatState;
                }
                else {
                    state = fleeState;
                }
            }
            else if (doesRetreat && state != retreatState) {
                //if the enemy is getting in your face, retreat for breathing room
                bool recentHitAggro = false;
                // Counts hits within definitionOfRecent of now; four or more makes the bot respond
                // to the pressure.
                int recentHitCount = 0;
                for (int i=0; i < recentHitTimes.Length; i++) {
                    if (Time.time - recentHitTimes[i] <= definitionOfRecent) {
                        recentHitCount++;
                    }
                }
                if (recentHitCount >= 4) {
                    recentHitAggro = true;
                }

                if (recentHitAggro) {
                    // Under pressure a bot that needs a gun flees; otherwise it fights back when
                    // health is above 0.4 and retreats when it is not.
                    if (aiPlayer.NeedsGun()) {
                        state = fleeState;
                    } else {
                        if (aiPlayer.health > 0.4f) {
                            if (state != attackState) {
                                state = attackState;
                            }
                        } else {
                            state = retreatState;
                        }
                    }
                }
            }
        }

        // Updated for every non-teammate hit, even in the guarded states, so the idle check in the
        // spacing jobs sees the bot as engaged.
        lastHit = Time.time;
    }

    /// <summary>
    /// Joins a fight when an enemy hits a teammate within 20 units, but only if that enemy is
    /// nearer than the current target or there is none. The target switch is not forced, so inside
    /// the three second window the old target can stay while the state still becomes push.
    /// </summary>
    public void TeammateHit(NetworkedPlayer hitter) {
        if (aiPlayer == null) return;
        if (hitter == null || aiPlayer.IsTeammate(hitter)) return;

        if (state != fleeState && state != healState && state != pushState && state != lootGunState) {

            //too far away
            if (Vector3.Distance(transform.position, hitter.transform.position) > 20) {
                return;
            }

            // Squared distances give the same ordering as distances without the square roots.
            if (target == null || Vector3.SqrMagnitude(transform.position - target.transform.position) > Vector3.SqrMagnitude(transform.position - hitter.transform.position)) {
                SetTarget(hitter, false, false);
                state = pushState;
            }
        }
    }

    /// <summary>
    /// Same rule as TeammateHit, applied to an enemy a teammate is attacking: within 20 units and
    /// nearer than the current target switches to push on it.
    /// </summary>
    public void TeammateAttacking(NetworkedPlayer attackTarget) {
        if (aiPlayer == null) return;
        if (attackTarget == null || aiPlayer.IsTeammate(attackTarget)) return;

        if (state != fleeState && state != healState && state != pushState && state != lootGunState) {

            //too far away
            if (Vector3.Distance(transform.position, attackTarget.transform.position) > 20) {
                return;
            }

            if (target == null || Vector3.SqrMagnitude(transform.position - target.transform.position) > Vector3.SqrMagnitude(transform.position - attackTarget.transform.position)) {
                SetTarget(attackTarget, false, false);
                state = pushState;
            }
        }
    }

    /// <summary>
    /// Switches to the dead state, whose entry clears the target.
    /// </summary>
    public void Die() {
        state = deadState;
    }

    /// <summary>
    /// True only while the AIPlayer is spectated; most states check it on entry and divert to
    /// warpath.
    /// </summary>
    public bool ShouldWarpath() {
        if (aiPlayer != null && aiPlayer.spectated) return true;

        return false;
    }

    /// <summary>
    /// Builds the behaviour of the state being entered by attaching jobs to the current state; many
    /// branches immediately switch to another state instead. The entered state's name is shown
    /// through SetStateString first.
    /// </summary>
    protected override void EnterState(State stateEntered)
    {
        if (aiPlayer == null) return;

        //for debugging
        aiPlayer.SetStateString(stateEntered.name);

        //aiPlayer must have gotten stuffed somewhere
        if (stateEntered != deadState && aiPlayer.isDead) {
            // A bot that is already dead is forced into the dead state before any jobs are
            // attached.
            state = deadState;
            return;
        }

        //these jobs are common to basically all states
        state.AddJob(new Job(MovementFailsafe(),true));
        state.AddJob(new Job(DinoDismount(), true));
        state.AddJob(new Job(DinoDesire(), true));
        state.AddJob(new Job(WaitForLock(), true));

        if (stateEntered == lockedState)
        {
            ClearTarget();
            // The locked state polls once a second and returns to wander as soon as the bot is
            // alive and its movement is no longer locked.
            state.AddJob(new Job(DoPeriodically(1, 1, () => {
                if (aiPlayer != null && aiPlayer.IsAlive() && !aiPlayer.MovementLocked()) {
                    state = wanderState;
                }
            }), true));
        }

        if (stateEntered == idleState)
        {
            ClearTarget();
            // Idle lasts about one second before moving to wander, provided the bot is alive.
            state.AddJob(new Job(DoPeriodically(1, 1, () => {
                if (aiPlayer != null && aiPlayer.IsAlive()) {
                    state = wanderState;
                }
            }), true));
        }
        else if (stateEntered == wanderState)
        {
            ClearTarget();

            if (ShouldWarpath()) {
                state = warpathState;
                return;
            }

            state.AddJob(new Job(Wander(), true));

            // Runs each time WatchForTargets finds an enemy. Flee needs low health, a target with
            // at least twice the bot's health, fleeing enabled and a gun need; during the flee
            // cooldown it retreats only when health is below 0.4, otherwise the state is
            // unchanged. Otherwise it attacks when health is at least 40% of max or when
            // doesRetreat is false, and retreats in the remaining cases.
            state.AddJob(new Job(WatchForTargets(() => {
                if (aiPlayer != null && aiPlayer.health < fleeThreshold*aiPlayer.maxHealth && target.health >= aiPlayer.health*2 && doesFlee && aiPlayer.NeedsGun()) {
                    if (Time.time < nextFlee) {
                        if (aiPlayer != null && aiPlayer.health < 0.4f) {
                            state = retreatState;
                        }
                    }
                    else {
                        state = fleeState;
                    }
                } else if (aiPlayer != null && (aiPlayer.health >= 0.4f * aiPlayer.maxHealth) || !doesRetreat) {
                    state = attackState;
                } else {
                    state = retreatState;
                }
            }),true));

            // The gun search flag is fixed from NeedsGun at the moment wander is entered.
            state.AddJob(new Job(LookForPickups(aiPlayer != null && aiPlayer.NeedsGun(),false), true));
            state.AddJob(new Job(KeepInPlayZone(), true));
            state.AddJob(new Job(HealIfNecessary(), true));
            state.AddJob(new Job(TeamSeparation(), true));
        }
        else if (stateEntered == attackState)
        {
            if (ShouldWarpath()) {
                state = warpathState;
                return;
            }

            // In cooperative games an attack is only kept up near human players; otherwise the bot
            // retreats straight away.
            if (MatchManager.Instance().gameType == GameType.COOP && aiPlayer != null && !aiPlayer.nearRealPeople) {
                state = retreatState;
                return;
            }

            // Both times are reset so the five second idle check in KeepPreferredDistance does not
            // fire right after entering.
            lastHit = Time.time;
            lastShootTime = Time.time;

            state.AddJob(new Job(AntiPosse(), true));
            state.AddJob(new Job(TeamSeparation(), true));
            state.AddJob(new Job(KeepPreferredDistance(), true));

            // Once a second, returns to wander if the target is gone, dead or more than 13 units
            // away; while the bot is firing, lastShootTime is refreshed so the spacing job keeps
            // treating it as engaged.
            state.AddJob(new Job(DoPeriodically(1, 1, () => {
                if (this != null && aiPlayer != null) {
                    if (target == null || target.isDead || Vector3.Distance(transform.position, target.transform.position) > 13) {
                        state = wanderState;
                    }
                    else {
                        if (aiPlayer.IsFiring()) {
                            lastShootTime = Time.time;
                        }
                    }
                }
            }), true));

            // A bot without a gun does not stay in attack: it retreats during the flee cooldown
            // and flees otherwise.
            if (aiPlayer != null && aiPlayer.NeedsGun()) {
                if (Time.time < nextFlee) {

                    state = retreatState;
                }
                else {
                    state = fleeState;
                }
            }

            // Difficulty values are compared by order, so HARD and anything above it can switch to
            // push on a weak target.
            if (GameController.difficulty >= Difficulty.HARD) state.AddJob(new Job(PushIfNecessary(), true));
        }
        else if (stateEntered == pushState)
        {
            if (ShouldWarpath()) {
                state = warpathState;
                return;
            }

            // Reset for the same reason as in attack, before CloseDistance starts checking for
            // idleness.
            lastHit = Time.time;
            lastShootTime = Time.time;

            state.AddJob(new Job(AntiPosse(), true));
            state.AddJob(new Job(TeamSeparation(), true));
            state.AddJob(new Job(CloseDistance(), true));

            // Push lasts until the target is gone or dead, with no distance limit unlike attack.
            state.AddJob(new Job(DoPeriodically(1, 1, () => {
                if (this != null && aiPlayer != null) {
                    if (target == null || target.isDead) {
                        state = wanderState;
                    }
                    else {
                        if (aiPlayer.IsFiring()) {
                            lastShootTime = Time.time;
                        }
                    }
                }
            }), true));
        }
        else if (stateEntered == retreatState)
        {
            if (ShouldWarpath()) {
                state = warpathState;
                return;
            }

            // Moves away from the target, and every 2 to 5 seconds has an even chance to go to
            // wander or, if a target exists, back to attack.
            state.AddJob(new Job(KeepAwayFromTarget(), true));
            state.AddJob(new Job(DoPeriodically(2, 5, () => {
                if (UnityEngine.Random.Range(0,2) == 0) {
                    state = wanderState;
                }
                else {
                    if (target != null) {
                        state = attackState;
                    }
                    else {
                        state = wanderState;
                    }
                }
            }), true));
            state.AddJob(new Job(HealIfNecessary(), true));

            if (aiPlayer != null && aiPlayer.NeedsGun()) {
                state.AddJob(new Job(LookForPickups(findGun: true),true));
            }

            // After 2 to 5 seconds a bot that still needs a gun flees.
            state.AddJob(new Job(WaitThenDo(UnityEngine.Random.Range(2.0f,5.0f), () => {
                if (aiPlayer != null && aiPlayer.NeedsGun()) {
                    state = fleeState;
                }
            }),true));

            // A bot that needs a gun and is past the flee cooldown flees at once instead of
            // retreating.
            if (Time.time >= nextFlee && aiPlayer != null && aiPlayer.NeedsGun()) {
                state = fleeState;
            }

            if (GameController.difficulty >= Difficulty.HARD) state.AddJob(new Job(PushIfNecessary(), true));

            state.AddJob(new Job(TeamSeparation(), true));
        }
        else if (stateEntered == fleeState)
        {
            if (ShouldWarpath()) {
                state = warpathState;
                return;
            }

            ClearTarget();
            
            // Flee clears the target first and then runs from all enemies in range rather than
            // one.
            state.AddJob(new Job(Flee(), true));
            if (aiPlayer != null && aiPlayer.NeedsGun()) {
                state.AddJob(new Job(LookForPickups(true),true));
            }

            state.AddJob(new Job(TeamSeparation(), true));
        }   
        else if (stateEntered == lootState)
        {
            // Looting on foot only; a bot on a dino goes to wander instead.
            if (aiPlayer != null && aiPlayer.IsOnDino()) {
                state = wanderState;
            }
            else {
                state.AddJob(new Job(Loot(), true));

                // While not in the middle of picking up, an enemy sighting ends looting. Attacking
                // here needs 75% of max health, higher than the 40% used in wander and center; as
                // in wander, the health term is ignored when doesRetreat is false.
                state.AddJob(new Job(WatchForTargets(() => {
                    if (!pickingUp) {
                        if (aiPlayer != null && aiPlayer.health < fleeThreshold*aiPlayer.maxHealth && target.health >= aiPlayer.health*2 && doesFlee && aiPlayer.NeedsGun()) {
                            if (Time.time < nextFlee) {
                                state = retreatState;
                            }
                            else {
                                state = fleeState;
                            }
                        } else if (aiPlayer != null && aiPlayer.health >= 0.75f*aiPlayer.maxHealth || !doesRetreat) {
                            state = attackState;
                        } else {
                            state = retreatState;
                        }
                    }
                }),true));

                state.AddJob(new Job(TeamSeparation(), true));
            }
        }
        else if (stateEntered == healState)
        {
            // Heal runs alone; it does not add enemy scanning.
            state.AddJob(new Job(Heal(), true));
        }
        else if (stateEntered == lootGunState) {
            // Gun looting adds no enemy watcher, so it is not cut short by sightings.
            if (aiPlayer != null && aiPlayer.IsOnDino()) {
                state = wanderState;
            }
            else {
                state.AddJob(new Job(Loot(), true));
                state.AddJob(new Job(TeamSeparation(), true));
            }
        }
        else if (stateEntered == postLootState)
        {
            if (ShouldWarpath()) {
                state = warpathState;
                return;
            }

            // Pause after a pickup before returning to returnState, shorter on harder
            // difficulties: EASY 2.5 s, MEDIUM 2.0 s, HARD 1.0 s, PRO 0.2 s, and 2.0 s for any
            // other value.
            float waitTime = 2.0f;
            switch (GameController.difficulty)
            {
                case Difficulty.EASY:
                    waitTime = 2.5f;
                    break;
                case Difficulty.MEDIUM:
                    waitTime = 2.0f;
                    break;
                case Difficulty.HARD:
                    waitTime = 1.0f;
                    break;
                case Difficulty.PRO:
                    waitTime = 0.2f;
                    break;
            }

            state.AddJob(new Job(WaitThenDo(waitTime, ()=>{
                state = returnState;
            }),true));

            // An enemy seen during the pause sends the bot to attack or retreat with even odds.
            state.AddJob(new Job(WatchForTargets(()=>{
                if (aiPlayer != null) {
                    if (UnityEngine.Random.Range(0,2) == 0) {
                        state = attackState;
                    } else {
                        state = retreatState;
                    }
                }
            }),true));
        }
        else if (stateEntered == centerState)
        {
            if (ShouldWarpath()) {
                state = warpathState;
                return;
            }

            // Center walks to the play zone center and reacts to enemies with the same rules as
            // wander.
            state.AddJob(new Job(Center(), true));

            state.AddJob(new Job(WatchForTargets(() => {
                if (aiPlayer != null && aiPlayer.health < fleeThreshold*aiPlayer.maxHealth && target.health >= aiPlayer.health*2 && doesFlee && aiPlayer.NeedsGun()) {
                    if (Time.time < nextFlee) {
                        state = retreatState;
                    }
                    else {
                        state = fleeState;
                    }
                }else if (aiPlayer != null && (aiPlayer.health >= 0.4f * aiPlayer.maxHealth) || !doesRetreat) {
                    state = attackState;
                } else {
                    state = retreatState;
                }
            }),true));

            state.AddJob(new Job(HealIfNecessary(), true));
        }
        else if (stateEntered == berzerkState)
        {
            if (ShouldWarpath()) {
                state = warpathState;
                return;
            }

            state.AddJob(new Job(GoBerzerk(), true));
            state.AddJob(new Job(TeamSeparation(), true));
        }
        else if (stateEntered == warpathState)
        {
            // Warpath takes the nearest enemy anywhere, forced past the switch window and not
            // reported.
            if (aiPlayer != null) {
                SetTarget(aiPlayer.GetNearestEnemy(),force : true,report :false);
            }

            state.AddJob(new Job(WarpathTargets(), true));
            state.AddJob(new Job(AntiPosse(), true));
            state.AddJob(new Job(TeamSeparation(), true));
            state.AddJob(new Job(KeepPreferredDistance(), true));
            state.AddJob(new Job(HealIfNecessary(), true));

            if (aiPlayer != null && aiPlayer.NeedsGun()) {
                state.AddJob(new Job(LookForPickups(findGun: true), true));
            }
            // Warpath keeps fighting, healing and looting after kills, and only searches for guns
            // when it needs one on entry.
            state.AddJob(new Job(LootAfterKill(), true));
        }
        else if (stateEntered == deadState) {
            ClearTarget();
        }
    }

    protected override void ExitState(State stateExited)
    {
        base.ExitState (stateExited);
    }

    /// <summary>
    /// Enters the berserk state only from attack, retreat or push, and only above EASY difficulty.
    /// </summary>
    public void Berzerk() {
        if (state == attackState || state == retreatState || state == pushState) {
            if (GameController.difficulty > Difficulty.EASY) state = berzerkState;
        }
    }


    /// <summary>
    /// Watches for the target going from alive to not alive, either by dying or being cleared. Each
    /// such change triggers, about a second later, a single pickup scan, then another pause. The
    /// first check does not fire because the previous value starts as false. It polls about every
    /// half second.
    /// </summary>
    IEnumerator LootAfterKill() {
        bool lastTargetWasAlive = false;
        bool thisTargetIsAlive = false;
        while (true) {
            thisTargetIsAlive = (target != null && target.IsAlive());
            if (!thisTargetIsAlive && thisTargetIsAlive != lastTargetWasAlive)
            {
                yield return Util.WaitForSeconds(1.0f, 0.1f);
                state.AddJob(new Job(LookForPickups(singleIteration: true), true));
                yield return Util.WaitForSeconds(1.0f, 0.1f);
            }

            lastTargetWasAlive = thisTargetIsAlive;
            yield return Util.WaitForSeconds(0.5f, 0.1f);
        }
    }

    /// <summary>
    /// Keeps warpath on the nearest enemy: with no live target it takes the nearest enemy on the
    /// map; otherwise a closer enemy within 10 units replaces the target. Switches are forced and
    /// unreported, every 2 to 5 seconds.
    /// </summary>
    IEnumerator WarpathTargets() {

        ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;

        NetworkedPlayer nearestEnemy = null;
        float nearestEnemySquareDistance = 0.0f;
        float newSqrDistance = 0.0f;

        int colliderCount = 0;

        while (true) {
            // With no live target it takes the nearest enemy on the map; otherwise it looks for
            // a closer enemy within 10 units.
            if ((target == null || !target.IsAlive()) && aiPlayer != null) {
                SetTarget(aiPlayer.GetNearestEnemy(), true, false);
            }
            else {

                colliderCount = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_watchForTargets, targetMask);

                nearestEnemy = null;
                nearestEnemySquareDistance = float.PositiveInfinity;

                if (colliderCount > colliderArray_watchForTargets.Length) {
                    colliderCount = colliderArray_watchForTargets.Length;
                }
                
                for (int i=0; i < colliderCount; i++) {
                    NetworkedPlayer enemy;
                    if (cdm.TryGet < NetworkedPlayer>(colliderArray_watchForTargets [i], out enemy)) {
                        // Skips missing, self, dead and teammate hits so only live enemies are
                        // ranked.
                        if (enemy == null || enemy == aiPlayer || !enemy.IsAlive() || enemy.isDead || enemy.IsTeammate(aiPlayer)) continue;

                        newSqrDistance = Vector3.SqrMagnitude(enemy.transform.position - transform.position);
                        if (newSqrDistance < nearestEnemySquareDistance) {
                            nearestEnemy = enemy;
                            nearestEnemySquareDistance = newSqrDistance;
                        }
                    }
                }

                if (nearestEnemy != null) {
                    SetTarget(nearestEnemy, true, false);
                }
            }

            yield return Util.WaitForSeconds(UnityEngine.Random.Range(2.0f, 5.0f), 0.5f);
        }
    }

    /// <summary>
    /// Keeps berserk going only while the target it started with is still the target and still
    /// alive; any change, death or starting with no target sends the bot to wander. It checks every
    /// frame.
    /// </summary>
    IEnumerator GoBerzerk() {

        NetworkedPlayer previousTarget = this.target;

        //choose your initial berzerk distance
        state.AddJob(new Job(BerzerkDistance(), true));

        //when your initial target dies, revert to wander
        while (true) {
            if (previousTarget == null || (previousTarget != this.target || !previousTarget.IsAlive())) {
                state = wanderState;
                break;
            }
            
            yield return null;
        }
    }

    /// <summary>
    /// Every 1 to 2 seconds, switches to push when the target's health is at most 0.3, the bot's
    /// own is at least 0.5 and it does not need a gun, and then stops.
    /// </summary>
    IEnumerator PushIfNecessary() {
        while (true) {
            yield return Util.WaitForSeconds(UnityEngine.Random.Range(1.0f,2.0f), 0.5f);

            //push when nearby target is weak and you don't need health
            if (target != null && target.health <= 0.3f && aiPlayer != null && aiPlayer.health >= 0.5f && !aiPlayer.NeedsGun()) {
                state = pushState;
                break;
            }
        }
    }

    /// <summary>
    /// Checks at a difficulty-based interval whether to heal: 2 to 6 s on EASY and MEDIUM, 1 to 3 s
    /// on HARD, 1 s on PRO, with no wait for other values. When ShouldHeal is true it saves the
    /// current state as returnState, switches to heal and stops.
    /// </summary>
    IEnumerator HealIfNecessary() {
        while (true) {
            switch (GameController.difficulty) {
                case Difficulty.EASY:
                case Difficulty.MEDIUM:
                    yield return Util.WaitForSeconds(UnityEngine.Random.Range(2.0f,6.0f), 1.0f);
                    break;
                case Difficulty.HARD:
                    yield return Util.WaitForSeconds(UnityEngine.Random.Range(1.0f,3.0f), 1.0f);
                    break;
                case Difficulty.PRO:
                    yield return Util.WaitForSeconds(1.0f, 1.0f);
                    break;
            }

            if (aiPlayer != null && aiPlayer.ShouldHeal() ) {
                returnState = state;
                state = healState;
                break;
            }
        }
    }

    /// <summary>
    /// Sends the bot toward the play zone center again every 2 to 5 seconds.
    /// </summary>
    IEnumerator Center() {
        while (true) {
            if (aiPlayer != null) {
                aiPlayer.SetDestination(PlayAreaWall.playZoneCenter);
            }
            
            yield return Util.WaitForSeconds(UnityEngine.Random.Range(2.0f,5.0f), 1.0f);
        }
    }
    /// <summary>
    /// Stops in place, waits half a second, uses health, waits another second and then goes back to
    /// returnState.
    /// </summary>
    IEnumerator Heal() {

        if (aiPlayer != null) {
            aiPlayer.SetDestination(transform.position);
        }

        yield return Util.WaitForSeconds(0.5f, 0.1f);

        if (aiPlayer != null) {
            aiPlayer.UseHealth();
        }
        
        yield return Util.WaitForSeconds(1.0f, 0.1f);

        state = returnState;
    }

    /// <summary>
    /// Keeps AI teammates from crowding: when a live teammate with a higher view ID is within 3
    /// units, this bot sets stutterStepMultiplier to 0. Of two such teammates only the one with the
    /// lower view ID does this. It checks every 0.1 s while crowded and every second otherwise.
    /// With no teammate list it ends at once.
    /// </summary>
    IEnumerator TeamSeparation() {
        List<AIPlayer> teammates = MatchManager.Instance().AITeammates(aiPlayer);

        if (teammates == null) {
            yield break;
        }

        while (true) {
            bool occupied = false;

            if (aiPlayer != null && aiPlayer.photonView != null) { 
                foreach (NetworkedPlayer nt in teammates) {
                    if (nt == null || nt.photonView == null || !nt.IsAlive()) continue;

                    if (Vector3.Distance(aiPlayer.transform.position, nt.transform.position) > 3) continue;

                    if (nt.photonView.viewID > aiPlayer.photonView.viewID) {
                        aiPlayer.stutterStepMultiplier = 0;
                        occupied = true;
                        break;
                    }
                }
            }

            if (occupied) {
                yield return Util.WaitForSeconds(0.1f, 0.1f);
            }
            else {
                yield return Util.WaitForSeconds(1.0f, 0.1f);
            }
        }
    }

    /// <summary>
    /// Every 3 to 5 seconds, while the target is alive, looks within 2 units, ignoring triggers,
    /// for an enemy much closer than the target and retargets it. E.g. with the target 6 units
    /// away, a non-teammate 2.5 units away is under half (3) and is chosen. The switch is not
    /// forced, so it can be refused inside the three second window.
    /// </summary>
    IEnumerator AntiPosse() {
        ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
            

        while (true) {
            yield return Util.WaitForSeconds(UnityEngine.Random.Range(3.0f,5.0f), 1.5f);

            if (this == null || aiPlayer == null) break;

            if (target != null && target.IsAlive()) {
                int enemyCount = Physics.OverlapSphereNonAlloc(transform.position, 2, colliderArray_antiPosse, targetMask, QueryTriggerInteraction.Ignore);

                if (enemyCount > colliderArray_antiPosse.Length) {
                    enemyCount = colliderArray_antiPosse.Length;
                }

                NetworkedPlayer np;
                for (int i=0; i < enemyCount; i++) {
                    if (cdm.TryGet<NetworkedPlayer>(colliderArray_antiPosse[i], out np)) {
                        if (np == null || np == aiPlayer || !np.IsAlive()) continue;

                        if (Vector3.Distance(transform.position,np.transform.position) < 0.5f*Vector3.Distance(transform.position,target.transform.position)) {
                            if (aiPlayer != null && aiPlayer.IsTeammate(np)) continue;

                            SetTarget(np);
                            break;
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// True only when the chosen pickup is a world dinosaur.
    /// </summary>
    public bool TargetingDino() {
        if (targetPickup == null) {
            return false;
        }

        return (targetPickup.GetWorldDinosaur() != null);
    }

    /// <summary>
    /// Walks to targetPickup and collects it. It aborts to returnState if the pickup is missing,
    /// hidden or outside the play area, and to wander if the bot mounts a dino. It checks every 0.1
    /// s until within 1 unit, measured as squared distance at most 1. It then stops, plays a pickup
    /// animation for all clients and asks the master client to pick the item up for this bot.
    /// </summary>
    IEnumerator Loot() {

        WorldPickup wp;

        //if pickup disappears, cancel mission
        if (targetPickup == null || targetPickup.IsHidden() || !PlayAreaWall.IsInArea(targetPickup.GetPosition())) {
            targetPickup = null;
            state = returnState;
            yield break;
        }

        if (aiPlayer != null) { 
            aiPlayer.SetDestination(targetPickup.GetPosition());
        }
        else {
            yield break;
        }

        // The loop also ends if the component is destroyed, and the check after it then goes to
        // the wander branch.
        while (this != null && Vector3.SqrMagnitude(transform.position - targetPickup.GetPosition()) > 1) {
            if (aiPlayer != null && aiPlayer.IsOnDino()) {
                targetPickup = null;
                state = wanderState;
                yield break;
            }

            if (targetPickup == null || targetPickup.IsHidden() || !PlayAreaWall.IsInArea(targetPickup.GetPosition())) {
                if (returnState != null) {
                    state = returnState;
                }
                else {
                    state = wanderState;
                }
                yield break;
            }

            yield return Util.WaitForSeconds(0.1f, 0.1f);
        }

        if (this != null && targetPickup != null && !targetPickup.IsHidden() && Vector3.SqrMagnitude(transform.position - targetPickup.GetPosition()) <= 1) {
            // Marks the pickup sequence so the loot state's enemy callback does not switch state
            // in the middle of it.
            pickingUp = true;
            aiPlayer.SetDestination(transform.position);

            yield return Util.WaitForSeconds(UnityEngine.Random.Range(0.5f,1f), 0.5f);

            wp = targetPickup.GetWorldPickup();
            if (wp != null) {
                // Weapons play the gun pickup animation; every other pickup plays the other one.
                aiPlayer.photonView.RPC(wp is WeaponPickup ? "PickupGunAnim" : "PickupOtherAnim", PhotonTargets.All);
            }

            yield return Util.WaitForSeconds(0.5f, 0.1f);

            if (wp != null && wp.photonView != null) {
                // Crates take ammo first. A bot that needs a gun takes the first weapon in the
                // crate that is not nunchucks. Without such a gun it takes the first item of any
                // kind, and an empty crate gives nothing.
                if (wp is CratePickup) {

                    bool gunFound = false;

                    //try to get ammo
                    aiPlayer.TryGetAmmo((CratePickup)wp);

                    if (aiPlayer.NeedsGun()) {
                        foreach (WorldPickup crateContent in ((CratePickup)wp).contents) {
                            //get the first gun found, as long as it's not a Nunchuck
                            if (crateContent is WeaponPickup && ((WeaponPickup)crateContent).gunDescriptor != null) {
                                if (((WeaponPickup)crateContent).gunDescriptor.type != GunType.NUNCHUCKS) {
                                    crateContent.photonView.RPC("PickUp",PhotonTargets.MasterClient,aiPlayer.photonView.viewID);
                                    gunFound = true;
                                    break;
                                }
                            }
                        }
                    }

                    //or you can just pick up the first pickup you find
                    if (!gunFound) {
                        if (((CratePickup)wp).contents.Count > 0) {
                            ((CratePickup)wp).contents[0].photonView.RPC("PickUp",PhotonTargets.MasterClient,aiPlayer.photonView.viewID);
                        }
                    }
                }
                else {
                    wp.photonView.RPC("PickUp",PhotonTargets.MasterClient,aiPlayer.photonView.viewID);
                }
            }

            yield return Util.WaitForSeconds(0.5f, 0.1f);

            // postLootState is set before pickingUp is cleared; postLootState later returns to
            // returnState.
            state = postLootState;
            pickingUp = false;
        }
        else {
            state = wanderState;
        }
    }

    /// <summary>
    /// Scans within 10 units for the nearest acceptable pickup and switches to loot it, repeating
    /// every 2 to 3 seconds unless singleIteration is set, which runs one scan. Bots on a dino
    /// never scan. With findGun the loot returns to wander through the gun looting state; otherwise
    /// it returns to the state that was current.
    /// </summary>
    IEnumerator LookForPickups(bool findGun = false, bool singleIteration = false)
    {
        if (aiPlayer != null && aiPlayer.IsOnDino()) {
            yield break;
        }

        bool firstIteration = true;
        while (!singleIteration || firstIteration) {
            firstIteration = false;

            if (aiPlayer == null || aiPlayer.IsOnDino()) {
                break;
            }

            IWorldPickup chosenPickup = null;

            float smallestSquaredDistance = float.PositiveInfinity;
            float thisSquaredDistance;

            int colliderCount = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_lookForPickups, pickupsMask);

            if (colliderCount > colliderArray_lookForPickups.Length) {
                colliderCount = colliderArray_lookForPickups.Length;
            }
                
            for (int i=0; i < colliderCount; i++) {
                IWorldPickup wp;
                if (Arena.TryGetIWorldPickupFromCollider(colliderArray_lookForPickups[i], out wp)) {

                    if (wp == null) continue;

                    //if AI needs a gun, look only for gun pickups
                    if (findGun) {

                        // A pickup can only match one of these casts at a time; a pickup matching
                        // none of the three stays invalid and is skipped.
                        WeaponPickup wep = wp as WeaponPickup;
                        CratePickup crate = wp as CratePickup;
                        WorldDinosaur wd = wp as WorldDinosaur;

                        // Dinosaurs are skipped during the cooldown after a forced dismount.
                        if (wd != null && Time.time <= noDinosUntil) {
                            Util.LogFormat("NO DINOS UNTIL");
                            continue;
                        }

                        bool valid = false;

                        if (wep != null) {
                            // Only weapons whose gun type the bot still needs count.
                            if (wep.IsHidden() || !aiPlayer.NeedsGunType(wep.GetGunType())) {
                                continue;
                            }
                            else {
                                wp = wep;
                                valid = true;
                            }
                        }

                        if (crate != null) {
                            if (crate.IsHidden() || !aiPlayer.NeedsGunFromCrate(crate)) {
                                continue;
                            }
                            else {
                                wp = crate;
                                valid = true;
                            }
                        }

                        if (wd != null) {
                            // Dinosaurs count only when the bot is not riding one and currently
                            // wants one.
                            if (wd.IsHidden() || aiPlayer.IsOnDino() || !wantsDino) {
                                continue;
                            }
                            else {
                                wp = wd;
                                valid = true;
                            }
                        }

                        if (!valid) continue;
                    }
                    else {
                        // Outside a gun search, a pickup must be visible, worth taking at this
                        // bot's lootiness and inside the play area.
                        if (wp == null || wp.IsHidden() || !aiPlayer.IsPickupWorthwhile(wp,lootiness) || !PlayAreaWall.IsInArea(wp.GetPosition())) {
                            continue;
                        }
                    }

                    if (wp != null) { 
                        thisSquaredDistance = Vector3.SqrMagnitude(wp.GetPosition() - transform.position);
                        if (thisSquaredDistance < smallestSquaredDistance) {
                            chosenPickup = wp;
                            smallestSquaredDistance = thisSquaredDistance;
                        }
                    }

                }
            }

            if (chosenPickup != null) {
                targetPickup = chosenPickup;
                
                if (findGun) {
                    // A gun loot always returns to wander afterwards, not to the state it
                    // interrupted.
                    returnState = wanderState;
                    state = lootGunState;
                }
                else {
                    returnState = state;
                    state = lootState;
                }
            }

            yield return Util.WaitForSeconds(UnityEngine.Random.Range(2.0f,3.0f), 0.5f);
        }
    }

    /// <summary>
    /// Every 1 to 2 seconds, sends a bot that is outside the play area back to wander, once.
    /// </summary>
    IEnumerator KeepInPlayZone() {
        while (true) {
            yield return Util.WaitForSeconds(UnityEngine.Random.Range(1.0f,2.0f), 0.5f);
            if (aiPlayer == null) break;
            //just in case
            if (!PlayAreaWall.IsInArea(aiPlayer.transform.position)) {
                state = wanderState;
                break;
            }
        }
    }
    /// <summary>
    /// Runs from every live player within 10 units for 6 to 10 seconds, or until health rises above
    /// fleeThreshold. The escape direction is the opposite of the summed vectors to those players.
    /// E.g. players at offsets (5,0,0) and (0,0,5) sum to (5,0,5); normalized this is about
    /// (0.71,0,0.71), so the goal is about 14.1 units back on both axes. On exit the flee cooldown
    /// is set 3 to 5 seconds ahead and the bot wanders.
    /// </summary>
    IEnumerator Flee()
    {
        float fleeTime = Time.time + UnityEngine.Random.Range(6.0f,10.0f);
        float lastInsufficientTime = Time.time;

        ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;

        while (aiPlayer != null && (aiPlayer.health/aiPlayer.maxHealth) <= fleeThreshold && Time.time < fleeTime) {
            if (aiPlayer == null) break;

            Vector3 fleeVector = Vector3.zero;
            int fleeVectorCount = 0;

            int enemyCount = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_flee, targetMask);

            if (enemyCount > colliderArray_flee.Length) {
                enemyCount = colliderArray_flee.Length;
            }

            for (int i=0; i < enemyCount; i++) {
                NetworkedPlayer np;
                if (cdm.TryGet<NetworkedPlayer>(colliderArray_flee[i], out np)) {
                    if (np == null || np == aiPlayer || !np.IsAlive() || np.isDead) continue;

                    fleeVector += np.transform.position - transform.position;
                    fleeVectorCount++;
                }
            }

            if (fleeVectorCount > 0) {
                NavMeshHit nmh;
                // When the nearest navmesh point within 20 units is more than 15 units from the
                // desired spot, the bot runs 20 units in a random direction instead; if no navmesh
                // point is found it still heads for the desired spot. Each goal is moved inside
                // the play area first.
                if (NavMeshHandler.SamplePosition(FilteredPosition(transform.position - fleeVector.normalized * 20), out nmh, 20, aiPlayer.navGroup)) {
                    if (Vector3.Distance(transform.position - fleeVector.normalized * 20, nmh.position) > 15) {

                        //try the other direction if you can
                        aiPlayer.SetDestination(FilteredPosition(transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0.0f,360.0f), 0) * fleeVector.normalized * 20));
                    }
                    else {
                        aiPlayer.SetDestination(FilteredPosition(transform.position - fleeVector.normalized * 20));
                    }
                }
                else {
                    aiPlayer.SetDestination(FilteredPosition(transform.position - fleeVector.normalized * 20));
                }

                lastInsufficientTime = Time.time;
            } else {
                // After more than five seconds with nobody in range, flee ends early with a
                // shorter 1 to 3 second cooldown.
                if (Time.time - lastInsufficientTime > 5.0f) {
                    nextFlee = Time.time + UnityEngine.Random.Range(1f,3f);
                    state = wanderState;
                }
            }

            yield return Util.WaitForSeconds(UnityEngine.Random.Range(0.5f,1.5f), 0.5f);
        }
        nextFlee = Time.time + UnityEngine.Random.Range(3f,5f);
        state = wanderState;
    }

    /// <summary>
    /// Moves a point to the closest point inside the play area, passing safeZoneOnly through.
    /// </summary>
    Vector3 FilteredPosition(Vector3 position, bool safeZoneOnly = false) {
        return PlayAreaWall.ClosestInside(position, safeZoneOnly);
    }

    /// <summary>
    /// Keeps choosing a spot 15 units from the target on the bot's side, every 0.5 to 1 seconds,
    /// and goes to wander when the target is gone or dead.
    /// </summary>
    IEnumerator KeepAwayFromTarget()
    {
        while (true) {
            if (this == null || aiPlayer == null) break;

            if (target == null || !target.IsAlive()) {
                state = wanderState;
                break;
            }

            Vector3 away = transform.position - target.transform.position;
            // A zero offset cannot be normalized to a direction, so a random horizontal direction
            // is used instead.
            if (away.magnitude == 0) {
                away = (Quaternion.Euler(0, UnityEngine.Random.Range(0.0f,360.0f), 0) * Vector3.forward);
            }

            aiPlayer.SetDestination(FilteredPosition(target.transform.position + away.normalized * 15));

            yield return Util.WaitForSeconds(UnityEngine.Random.Range(0.5f, 1), 0.5f);
        }
    }

    /// <summary>
    /// Calls onPeriod forever at a random interval between the two bounds, or a fixed one when they
    /// are equal.
    /// </summary>
    IEnumerator DoPeriodically(float minPeriod, float maxPeriod, Action onPeriod) {
        while (true) {

            yield return Util.WaitForSeconds(minPeriod != maxPeriod ? UnityEngine.Random.Range(minPeriod, maxPeriod) : minPeriod, 0.5f);

            if (onPeriod != null) onPeriod.Invoke();
        }
    }

    /// <summary>
    /// Holds the bot in a distance band around the target, every 0.5 to 1 seconds, and ends when
    /// the target is cleared. If neither hit nor shot in over five seconds, it moves to a random
    /// point around the target. On a dino the band is 0.7 to 1.2 of PreferredDinoDistance. When the
    /// bot is outside the band, it heads back to the aimed distance with up to 15 degrees of random
    /// spread.
    /// </summary>
    IEnumerator KeepPreferredDistance() {
        // This local shadows the preferredDistance field, which is only read through
        // this.preferredDistance.
        float preferredDistance;
        float lowerDistance;
        float upperDistance;

        Vector3 vector;
        float distance;

        while (true) {
            if (this != null && aiPlayer != null && target != null) {

                if (aiPlayer.IsOnDino()) {
                    preferredDistance = aiPlayer.PreferredDinoDistance();
                    lowerDistance = 0.7f*preferredDistance;
                    upperDistance = 1.2f*preferredDistance;

                    //if we haven't been hit recently, DO SOMETHING
                    if (Time.time - lastHit > 5.0f && Time.time > lastShootTime + 5.0f) {
                        aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0,UnityEngine.Random.Range(0.0f,360f),0) * Vector3.forward * upperDistance));
                    } else {
                            //we're just homing in on our preferred distance
                        vector = transform.position - target.transform.position;
                        distance = vector.magnitude;
                        if (distance < lowerDistance || distance > upperDistance) {
                            aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0,UnityEngine.Random.Range(-15,15.0f),0) * vector.normalized * preferredDistance));
                        }
                    }
                }
                else {
                    // Ranged bots use the rolled field with a 0.7 to 1.2 band; e.g. 5 gives 3.5 to
                    // 6, aiming at 5. Melee bots use half to all of the melee distance and aim at
                    // 0.7 of it; e.g. 2 gives 1 to 2, aiming at 1.4.
                    if (!aiPlayer.MeleeDistance(out preferredDistance)) {
                        preferredDistance = this.preferredDistance;
                        upperDistance = preferredDistance*1.2f;
                        lowerDistance = preferredDistance*0.7f;
                    }
                    else {
                        upperDistance = preferredDistance;
                        lowerDistance = preferredDistance*0.5f;
                        preferredDistance *= 0.7f;
                    }

                    //if we haven't been hit recently, DO SOMETHING
                    if (Time.time - lastHit > 5.0f && Time.time > lastShootTime + 5.0f) {
                        aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0,UnityEngine.Random.Range(0.0f,360f),0) * Vector3.forward * 2.5f));
                    } else {
                            //we're just homing in on our preferred distance
                        vector = transform.position - target.transform.position;
                        distance = vector.magnitude;
                        if (distance < lowerDistance || distance > upperDistance) {

                            //if I'm too close, just run away
                            if (distance <= 0.8) {
                                vector = (Quaternion.Euler(0, UnityEngine.Random.Range(0.0f,360.0f), 0) * Vector3.forward);
                            }

                            aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0,UnityEngine.Random.Range(-15,15.0f),0) * vector.normalized * preferredDistance));
                        }
                    }
                }

                yield return Util.WaitForSeconds(UnityEngine.Random.Range(0.5f, 1), 0.5f);
            }
            else {
                break;
            }
        }
    }

    /// <summary>
    /// Push spacing: like KeepPreferredDistance on foot, but a non-melee bot aims for 2 units, with
    /// the band at 0.7 to 1.2 of the distance; e.g. 2 gives 1.4 to 2.4.
    /// </summary>
    IEnumerator CloseDistance() {
        float preferredDistance;

        Vector3 vector;
        float distance;

        while (true) {
            if (this != null && aiPlayer != null && target != null) {
                if (!aiPlayer.MeleeDistance(out preferredDistance)) {
                    preferredDistance = 2;
                }

                //if we haven't been hit recently, DO SOMETHING
                if (Time.time - lastHit > 5.0f && Time.time > lastShootTime + 5.0f) {
                    aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0,UnityEngine.Random.Range(0.0f,360f),0) * Vector3.forward * 2.5f));
                } else {
                    //we're just homing in on our preferred distance
                    vector = transform.position - target.transform.position;
                    distance = vector.magnitude;
                    if (distance < 0.7f*preferredDistance || distance > 1.2f*preferredDistance) {

                        //if I'm too close, just run away
                        if (distance <= 0.8) {
                            vector = (Quaternion.Euler(0, UnityEngine.Random.Range(0.0f,360.0f), 0) * Vector3.forward);
                        }

                        aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0,UnityEngine.Random.Range(-15,15.0f),0) * vector.normalized * preferredDistance));
                    }
                }


                yield return Util.WaitForSeconds(UnityEngine.Random.Range(0.5f, 1), 0.5f);
            }
            else {
                break;
            }
        }
    }

    /// <summary>
    /// Every 1 to 2 seconds picks a random point on a circle around the target at the melee
    /// distance, or 2 units without one, so the bot circles in close; it ends when the target is
    /// cleared.
    /// </summary>
    IEnumerator BerzerkDistance() {
        float preferredDistance;

        while (true) {
            if (this != null && aiPlayer != null && target != null) {
                if (!aiPlayer.MeleeDistance(out preferredDistance)) {
                    preferredDistance = 2;
                }

                aiPlayer.SetDestination(FilteredPosition(target.transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0.0f, 360.0f), 0) * Vector3.forward * preferredDistance));

                yield return Util.WaitForSeconds(UnityEngine.Random.Range(1.0f, 2.0f), 0.5f);
            }
            else {
                break;
            }
        }
    }

    /// <summary>
    /// Walks the arena's wander loop from the node nearest the bot, in a direction chosen once per
    /// entry. Each 2 to 2.25 seconds, once within 10 units (squared distance 100) of the node and
    /// not crossing an off-mesh link, it advances to the neighbouring node. When the loop has no
    /// next node the bot switches to center; with no loop or no start node the job just ends.
    /// </summary>
    IEnumerator Wander()
    {
        if (aiPlayer != null) { 

        bool reverse = (UnityEngine.Random.Range(0,2) == 0);

            AIWanderLoop wanderLoop = Arena.Current().AiWanderLoop();
            if (wanderLoop == null) {
                yield break;
            }
            Transform next = wanderLoop.NearestNode(transform.position, conservativeZonePlayer);

            if (next == null) yield break;

            //go to the next node
            aiPlayer.SetDestination(next.position);
            while (true) {
                if (aiPlayer == null) break;

                if (next != null && Vector3.SqrMagnitude(next.position - transform.position) <= 100 && aiPlayer.navAgent != null && !aiPlayer.navAgent.isOnOffMeshLink) {

                    if (reverse) {
                        next = wanderLoop.NextNode(next,conservativeZonePlayer);
                    }
                    else {
                        next = wanderLoop.PreviousNode(next,conservativeZonePlayer);
                    }
                    if (next != null) {
                        aiPlayer.SetDestination(next.position);
                    }

                }
                if (next == null) {

                    state = centerState;
                    break;
                } else {
                    yield return Util.WaitForSeconds(UnityEngine.Random.Range(2.0f, 2.25f), 0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Every 0.5 to 1.5 seconds, finds the nearest live non-teammate within 10 units, makes it the
    /// target (forced and reported) and calls onComplete. The callback runs on every scan that
    /// finds someone, not only on a change of target.
    /// </summary>
    IEnumerator WatchForTargets(Action onComplete) {

        ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;

        NetworkedPlayer nearestEnemy = null;
        float nearestEnemySquareDistance = 0.0f;
        float newSqrDistance = 0.0f;

        while (true) {
            if (aiPlayer == null) {
                yield break;
            }

            nearestEnemy = null;
            nearestEnemySquareDistance = float.PositiveInfinity;

            int colliderCount = Physics.OverlapSphereNonAlloc(transform.position, 10, colliderArray_watchForTargets, targetMask);

            if (colliderCount > colliderArray_watchForTargets.Length) {
                colliderCount = colliderArray_watchForTargets.Length;
            }

            for (int i=0; i < colliderCount; i++) {
                NetworkedPlayer enemy;
                if (cdm.TryGet < NetworkedPlayer>(colliderArray_watchForTargets [i], out enemy)) {
                    if (enemy == null || enemy == aiPlayer || !enemy.IsAlive() || enemy.isDead || enemy.IsTeammate(aiPlayer)) continue;

                    newSqrDistance = Vector3.SqrMagnitude(enemy.transform.position - transform.position);
                    if (newSqrDistance < nearestEnemySquareDistance) {
                        nearestEnemy = enemy;
                        nearestEnemySquareDistance = newSqrDistance;
                    }
                }
            }

            if (nearestEnemy != null) {
                SetTarget(nearestEnemy, force : true);
                if (onComplete != null) {
                    onComplete.Invoke();
                }
            }
            yield return Util.WaitForSeconds(UnityEngine.Random.Range(0.5f,1.5f), 0.5f);
        }
    }

    /// <summary>
    /// Waits the given time once and then runs the action.
    /// </summary>
    IEnumerator WaitThenDo(float waitTime, Action action) {
        yield return Util.WaitForSeconds(waitTime, 1.0f);
        if (action != null) action.Invoke();
    }

    /// <summary>
    /// Every three seconds compares the bot's position with the one before the wait. An exactly
    /// unchanged position on a live bot counts as stuck and switches to retreat if it has a target,
    /// otherwise to wander.
    /// </summary>
    IEnumerator MovementFailsafe() {
        Vector3 lastPosition;

        while (true) {
            if (this == null || transform == null) {
                yield break;
            }
            lastPosition = transform.position;

            yield return Util.WaitForSeconds(3, 0.1f);

            if (this == null || aiPlayer == null) yield break;

            if (lastPosition == transform.position && aiPlayer != null && aiPlayer.IsAlive()) {
                if (target != null) {
                    state = retreatState;
                } else {
                    state = wanderState;
                }
            }
        }
    }

    /// <summary>
    /// Every 3 to 8 seconds, dismounts a bot that is on a dino and having trouble pathing, and bars
    /// dinos from gun searches for ten seconds.
    /// </summary>
    IEnumerator DinoDismount() {
        while (true) {
            yield return Util.WaitForSeconds(UnityEngine.Random.Range(3,8.0f), 2.0f);

            if (aiPlayer != null && aiPlayer.IsOnDino() && aiPlayer.HavingTroublePathing()) {
                aiPlayer.DoDinoDismount();
                noDinosUntil = Time.time + 10;
            }
        }
    }

    /// <summary>
    /// Rerolls wantsDino with even odds every 3 to 15 seconds.
    /// </summary>
    IEnumerator DinoDesire() {
        while (true) {
            wantsDino = (UnityEngine.Random.Range(0,2) == 0);
            yield return Util.WaitForSeconds(UnityEngine.Random.Range(3,15.0f), 3.0f);
        }
    }

    /// <summary>
    /// Checks every frame and switches to the locked state as soon as movement is locked, unless
    /// already locked.
    /// </summary>
    IEnumerator WaitForLock() {
        while (true) {
            if (state != lockedState && aiPlayer != null && aiPlayer.MovementLocked()) {
                state = lockedState;
            }

            yield return null;
        }
    }
}
