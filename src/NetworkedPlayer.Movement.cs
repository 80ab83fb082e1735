using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;

public partial class NetworkedPlayer : Photon.PunBehaviour {

    protected float RunSpeed() {
        return modifiedRunSpeed;
    }

    /// <summary>
    /// A rider always moves at run speed; on foot, melee weapons have their own walk speed.
    /// </summary>
    protected float WalkSpeed() {
        if(IsOnDino()) {
            return RunSpeed();
        }

        if(currentWeaponDescriptor != null && 
                currentWeaponDescriptor.type == Weapon.Type.MELEE) {
            return walkSpeed_melee;
        }

        return walkSpeed_range;
    }
    
    public float PreferredDinoDistance() {
        if(baseDinoObj != null) {
            return baseDinoObj.preferredDistance;
        }

        // Without a base dino object the distance is 5.
        return 5f;
    }
    
    public bool MeleeDistance(out float distance) {            
        if(currentWeaponDescriptor != null && 
            currentWeaponDescriptor.type == Weapon.Type.MELEE) {
            // Adds half a unit of slack to the weapon's reach; a reach of 2 gives 2.5.
            distance = currentWeaponDescriptor._actualMeleeReach + 0.5f;

            return true;
        }
        else {
            // No weapon or a ranged weapon gives zero and false.
            distance = 0f;

            return false;
        }
    }
    
    private void InputMovement() {
        // Recorded before the lock check, so it updates even on frames where movement is locked.
        lastBodyRotation = body != null && body.bodyPivot != null ?
            body.bodyPivot.rotation :
            Quaternion.identity;
        
        if(MovementLocked()) {
            return;
        }

        bool isMeleeWeapon = currentWeaponDescriptor != null && 
                                currentWeaponDescriptor.type == Weapon.Type.MELEE;
        Vector2 attackVector = InputManager.AttackInput();
        
        if(IsOnDino()) {            
            attackVector = Vector2.zero;
        }

        Vector3 accel = Vector3.zero;
        Quaternion rot = Quaternion.identity;
        bool normalAttackRotationChanged = false;
        // Move input is normalized, so how far the stick is pushed does not change speed, only
        // direction.
        if(InputManager.MoveInput() != Vector2.zero) {
            Vector3 direction = new Vector3(InputManager.MoveInput().x, 0f, InputManager.MoveInput().y);
            direction.Normalize();

            accel += direction;
        }

        // Normalizing zero stays zero, so no input means no movement.
        accel.Normalize();
        // No movement while the pickup animation plays.
        if(animator != null && animator.GetBool("PickingUp")) {
            accel = Vector3.zero;
        }

        // radii avoidance
        foreach(var kv in radii) {
            NetworkedPlayer enemy = kv.Key;
            if(enemy != null && enemy != this && enemy.IsAlive()) {
                radiusDelta = transform.position - enemy.transform.position;

                // if in enemy radius
                if(radiusDelta.magnitude <= kv.Value + navRadius) {
                    // if moving mostly towards the enemy
                    if(Vector3.Dot(accel, -radiusDelta) > 0.75f) {
                        // set path perpendicular to radius
                        Vector3 proj = Vector3.Project(accel, Quaternion.Euler(0f, 90f, 0f) * radiusDelta);
                        // Projecting onto the delta turned 90 degrees about Y keeps only the
                        // sideways part, so the player slides around the other instead of into
                        // them.
                        accel = proj.normalized;
                        accel.y = 0f;
                        // Only the first matching player deflects the move.
                        break;
                    }
                }
            }
        }

        // set move offset only if we're currently moving
        if(accel != Vector3.zero) {
            moveOffset = accel;
        }
        else {
            moveOffset = Vector3.zero;
        }

        {
            float speed = ShouldBeAimingStrict() ? WalkSpeed() : RunSpeed();

            lastUpdate = Time.time;
            // Example: speed 6, multiplier 1 and deltaTime 0.02 give 0.12 units this frame.
            intendedDist = speed * SpeedMultiplier() * Time.deltaTime;
            Vector3 move = accel * intendedDist;
            Vector3 nextPosition = transform.position + move;
            
            // Widened by half after the move is built; the larger value is how far the snapped
            // navmesh point may lie before a raycast limits it.
            intendedDist *= 1.5f;
            
            // The weight is the share kept of the current rotation: 0.9 shortly after aiming, 0.7
            // when idle, 0.3 when moving, so moving turns fastest.
            rot = body != null && body.bodyPivot != null ? 
                    Quaternion.Lerp(
                        accel == Vector3.zero ? body.bodyPivot.rotation : Quaternion.LookRotation(move.normalized, Vector3.up),
                            body.bodyPivot.rotation,
                            Time.time < lastAim + aimSmoothTime ? 0.9f : (accel == Vector3.zero ? 0.7f : 0.3f)
                        ) : Quaternion.identity;

            if(_mounting) {
                // Starts the 3-second grace window checked below.
                lastTimeMounting = Time.time;
            }
            // Takes the nearest navmesh point within 4 units of the intended position; if none,
            // the player stays where it is.
            if(NavMeshHandler.SamplePosition(nextPosition, out navMeshHit0, 4f, navGroup)) {
                // if far off the navmesh and not mounting in the last 3 seconds, 
                // something went wrong and you're going to die
                if(navMeshHit0.distance > 3f && Time.time - lastTimeMounting >= 3f) {
                    // Kills the player on every client and flushes at once instead of waiting for
                    // the next send.
                    photonView.RPC("Die", PhotonTargets.All, Vector3.zero, 0f);
                    PhotonNetwork.SendOutgoingCommands();
                    
                    return;
                }

                // On long frames (0.09 s or more, under about 11 fps) the step is always raycast,
                // so a large jump cannot cross a navmesh edge.
                if(Time.deltaTime >= 0.09f) {
                    if(NavMesh.Raycast(transform.position, navMeshHit0.position, out navMeshHit1, NavMesh.AllAreas)) {
                        nextPosition = navMeshHit1.position;
                    }
                    else {
                        nextPosition = navMeshHit0.position;
                    }
                }
                else {
                    // On normal frames the raycast runs only when the snapped point is farther
                    // than the widened tolerance.
                    if(Vector3.Distance(transform.position, navMeshHit0.position) > intendedDist && NavMesh.Raycast(transform.position, navMeshHit0.position, out navMeshHit1, NavMesh.AllAreas)) {
                        nextPosition = navMeshHit1.position;
                    }
                    else {
                        nextPosition = navMeshHit0.position;
                    }
                }
            }
            else {
                Util.LogFormat("NOT ON NAVMESH. position = {0}, nextPosition = {1}", transform.position, nextPosition);
                nextPosition = transform.position;
            }
            
            // inform the tutorial manager how far we moved
            if(tutorialManager != null) {
                // Reported before the position changes, so the distance is this frame's step.
                tutorialManager.PlayerMoved( Vector3.Distance( transform.position, nextPosition ) );

                if(fireEffect.IsPlaying()) {
                    tutorialManager.PlayerShot( Time.deltaTime );                    
                }
            }

            transform.position = nextPosition;
            
            if (attackVector != Vector2.zero) {
                if(fireEffect.CanStart()) {
                    // Started on all clients, and only when the effect allows a start.
                    photonView.RPC("StartFireEffect", PhotonTargets.All);
                }

                if (IsOnDino()) {
                    attackVector = Vector2.zero;
                } 
                else {
                    // we do aim assist first, and then...
                    if(body != null && body.bodyPivot != null) {
                        if(Time.time >= nextAimAssist) {
                            aimAssistTarget = null;

                            // Ranged weapons search a 6-unit sphere centred 6 units ahead along
                            // the aim; melee searches around the player.
                            this.numAimAssistTargets = Physics.OverlapSphereNonAlloc(transform.position + (isMeleeWeapon ? Vector3.zero : new Vector3(attackVector.x, 0f, attackVector.y).normalized * 6f), 6f, aimAssistTargets, grenadeTargetMask);
                            // Keeps the loop below the buffer size.
                            if(numAimAssistTargets > aimAssistTargets.Length) {
                                numAimAssistTargets = aimAssistTargets.Length;
                            }

                            ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
                            for(int i = 0; i < numAimAssistTargets; i++) {
                                NetworkedPlayer enemy;

                                // if we get a living enemy from collider and it's not us...
                                if(cdm.TryGet(aimAssistTargets[i], out enemy) && enemy != myPlayer && enemy.IsAlive() && !enemy.IsTeammate(this)) {
                                    
                                    // and if the angle between view direction and direction to player
                                    // is within aim assist parameters, 
                                    if(Vector2.Angle(attackVector, 
                                            new Vector2(enemy.transform.position.x - transform.position.x, 
                                                        enemy.transform.position.z - transform.position.z)
                                        ) <= aimAssistAngle
                                    ) {
                                        // The first matching collider wins, not the nearest.
                                        this.aimAssistTarget = enemy;
                                        break;
                                    }
                                }
                            }
                        }

                        // Eases aim speed back toward 15 after a target change has reset it to 0.
                        if(aimSpeed != 15f) {
                            aimSpeed = Mathf.Lerp(aimSpeed, 15f, 15f * Time.deltaTime);
                        }

                        if(aimAssistTarget != null) {
                            // AutoAimRotation also replaces attackVector, so the attack offset
                            // below points at the target.
                            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, AutoAimRotation(aimAssistTarget, out attackVector),
                                                            aimSpeed * Time.deltaTime);
                        }
                        else {
                            // the standard aim input code is still here. set the body
                            // rotation to input body rotation
                            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation,
                                Quaternion.LookRotation(new Vector3(attackVector.x, 0, attackVector.y),
                                            Vector3.up),
                                aimSpeed * Time.deltaTime);
                        }
                    }

                    // Once the fire time has passed it is pulled up to now, and lastAim holds the
                    // slow 0.9 rotation weight for aimSmoothTime.
                    if(Time.time > nextFire) {
                        nextFire = Time.time;
                        delayedFire = Vector3.zero;

                        lastAim = Time.time;
                    }

                    attackOffset = (new Vector3(attackVector.x, 0, attackVector.y)).normalized;
                }
            }
            else {
                if(fireEffect.IsPlaying()) {
                    // Stops only while playing, so idle frames send no RPC; the attack offset
                    // clears only then.
                    photonView.RPC("StopFireEffect", PhotonTargets.All);

                    attackOffset = Vector3.zero;
                }
            }

            
            // if not on a dino and we're not attempting to attack, attempt to aim
            // automatically at enemies.
            skipHoldAngle = IsOnDino();
            // Runs only when attack is held with no direction given.
            if(attackVector == Vector2.zero && InputManager.HoldingAttack()) {
                if(IsOnDino()) {
                    attackVector = Vector2.zero;
                }
                else {
                    // If the body isn't null, and there's a pivot...
                    if(body != null && body.bodyPivot != null) {
                        if(Time.time >= nextAimAssist) {
                            NetworkedPlayer prevAimAssistTarget = aimAssistTarget;
                            aimAssistTarget = null;

                            // Searches 12 units around the player, twice the directional search
                            // radius.
                            this.numAimAssistTargets = Physics.OverlapSphereNonAlloc(transform.position, 12f, aimAssistTargets, grenadeTargetMask);
                            if(numAimAssistTargets > aimAssistTargets.Length) {
                                numAimAssistTargets = aimAssistTargets.Length;
                            }

                            float closestEnemyDistance = float.PositiveInfinity;

                            ColliderDictionaryManager cdm = ColliderDictionaryManager.Instance;
                            for(int i = 0; i < numAimAssistTargets; i++) {
                                NetworkedPlayer enemy;
                                float angle, dist;

                                // if this is a living enemy that is not us
                                if(cdm.TryGet(aimAssistTargets[i], out enemy) && 
                                    enemy != null &&                                                    
                                    enemy != myPlayer &&
                                    enemy.IsAlive() &&
                                    !enemy.IsTeammate(this)) { 
                                    angle = Vector3.Angle(new Vector3(attackVector.x, 0f, attackVector.y), enemy.transform.position - transform.position);
                                    dist = Vector3.Distance(transform.position, enemy.transform.position);

                                    // if it's the closest enemy we've seen and nothing blocks the aim
                                    if(dist < closestEnemyDistance && !Physics.Raycast(transform.position + Vector3.up * 2f, enemy.transform.position - transform.position, dist, aimAssistBlockMask)) {    
                                        aimAssistTarget = enemy;
                                        closestEnemyDistance = dist;
                                    }
                                }
                            }

                            // Target reselection runs at most once per aimAssistPeriod; between
                            // scans the earlier target is kept.
                            nextAimAssist = Time.time + aimAssistPeriod;

                            if(aimAssistTarget != prevAimAssistTarget) {
                                // A new target restarts aim speed from zero, so the turn toward it
                                // ramps up.
                                aimSpeed = 0f;
                            }
                        }

                        if(aimAssistTarget != null) {
                            float dist = Vector3.Distance(transform.position, aimAssistTarget.transform.position);

                            // too close for a ranged weapon. exit aggressive autoaim.
                            if(dist >= (isMeleeWeapon ? 0f : 1f)) {
                                _autoAimRotation = AutoAimRotation(aimAssistTarget, out attackVector);

                                if(aimSpeed != 30f) {
                                    // Eases toward 30, twice the directional speed; at 60 fps each
                                    // frame closes a quarter of the gap.
                                    aimSpeed = Mathf.Lerp(aimSpeed, 30f, 15f * Time.deltaTime);
                                }

                                // Also stored in rot, so later smoothing this frame aims at the
                                // auto-aim rotation.
                                body.bodyPivot.rotation = rot = Quaternion.Slerp(body.bodyPivot.rotation, _autoAimRotation, aimSpeed * Time.deltaTime);
                                skipHoldAngle = true;
                            }
                            else {
                                attackVector = Vector2.zero;
                            }
                        }
                        else {
                            attackVector = Vector2.zero;
                        }
                    }
                    // regardless of whether we're auto aiming or not, set the player's
                    // attack offset to arbitrary direction
                    attackOffset = (new Vector3(attackVector.x, 0f, attackVector.y)).normalized;
                }
            }

            // Unless skipped, hold-angle or one-off attacks pin the auto-aim rotation when a
            // target exists; every other path eases toward rot at a rate of 7 per second.
            if(skipHoldAngle == false) {
                if(fireEffect.HoldAngle() || fireEffect.IsDoingOneOffAttack()) {
                    if(body != null && body.bodyPivot != null) {
                        if(aimAssistTarget != null) {
                            body.bodyPivot.rotation = _autoAimRotation;
                        }
                        else if(!normalAttackRotationChanged && body != null && body.bodyPivot != null) {
                            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, rot, 7f * Time.deltaTime);
                        }
                    }
                }
                else if(!normalAttackRotationChanged && body != null && body.bodyPivot != null) {
                    body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, rot, 7f * Time.deltaTime);
                }
            }
            else if(!normalAttackRotationChanged && body != null && body.bodyPivot != null) {
                body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, rot, 7f * Time.deltaTime);
            }
            
            // Velocity comes from the intended move, not the navmesh-corrected position.
            moveVelocity = move / Time.deltaTime;
        }
    }

    protected void ForcePlacement() {
        // Makes both synced positions equal the current one, so the next sync sees no disparity.
        syncedPosition = lastSyncedMovementPosition = transform.position; 

        if(body != null && body.bodyPivot != null) {
            syncedBodyRotation = body.bodyPivot.rotation;
        }
    }
    
    protected void SyncedMovement() {
        if(MovementLocked()) {
            return;
        }

        if(this == null || transform == null) {
            return;
        }
        
        // Taken before any correction, so the velocity below reflects only this frame's
        // correction.
        lastSyncedMovementPosition = transform.position;

        // Visible players are smoothed; hidden ones snap straight to the synced state.
        if(isVisible) {
            syncDisparity = Vector3.Distance(transform.position, syncedPosition);
                
            // no lerp speed if very close
            if(syncDisparity < 0.2f) {
                syncMovementSpeed = runSpeed;
            }

            // very far away, just teleport them over there
            if(syncDisparity > 20f) {
                syncMovementSpeed = runSpeed * 2f;
                transform.position = syncedPosition;
            }
            else if(syncDisparity < 2f) {
                syncMovementSpeed = Mathf.Lerp(syncMovementSpeed, runSpeed, 10f * Time.deltaTime);
                // At 60 fps this closes about a sixth of the gap each frame.
                transform.position = Vector3.Lerp(transform.position, syncedPosition, 10f * Time.deltaTime);
            }
            else {
                syncMovementSpeed = Mathf.Lerp(syncMovementSpeed, runSpeed * 1.5f, 3f * Time.deltaTime);
                
                transform.position =
                    Vector3.MoveTowards(transform.position, syncedPosition, syncMovementSpeed * Time.deltaTime);
            }
            if(body != null && body.bodyPivot != null) {
                body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, syncedBodyRotation, 10f * Time.deltaTime);
            }
        }
        else {
            transform.position = syncedPosition;
            if(body != null && body.bodyPivot != null) {
                body.bodyPivot.rotation = syncedBodyRotation;
            }
        }


        // Velocity is this frame's displacement after correction.
        moveVelocity = (transform.position - lastSyncedMovementPosition) / Time.deltaTime;
    }
    
    public Vector3 CameraOffset() {
        if(ArMatchManager.inArMode) {
            return Vector3.zero;
        }

        // Attack direction dominates: the full offset when only attacking, half when only moving,
        // and 85 percent toward the attack offset when both; with maxCameraOffset 4, moving only
        // gives 2.
        return moveOffset == Vector3.zero ? (attackOffset * maxCameraOffset) : 
                (attackOffset == Vector3.zero ? (moveOffset * maxCameraOffset * 0.5f) : Vector3.Lerp(moveOffset * maxCameraOffset * 0.5f, attackOffset * maxCameraOffset, 0.85f));
    }

    public Vector3 AttackOffset() {
        return attackOffset;
    }

    protected virtual void OnDestroy() {
        // Unregisters the player from the match, the view dictionary and collider lookups.
        MatchManager.Instance().RemoveNetworkedPlayer(this);

        photonViewDictionary.Remove(photonView);
        DeregisterColliders();
    }

    [PunRPC]
    protected void DoDroneAttack(int targetViewId, int droneId) {
    }

    [PunRPC]
    protected void MountDino(int dinoId) {
        // Unknown view ids and dinos of type NONE are ignored.
        PhotonView dinoView = PhotonView.Find(dinoId);

        if(dinoView != null) {
            WorldDinosaur dino = dinoView.gameObject.GetComponent<WorldDinosaur>();
            
            if(dino != null && dino.dinoType != WorldDinosaur.Type.NONE) {
                MountOverTime(dino);
            }
        }
    }

    [PunRPC]
    protected void DoEmote(int emoteType) {
        Util.LogFormat("DoEmote {0}", emoteType);
        // Negative emote types are rejected; dead or movement-locked players skip the emote.
        if(emoteType >= 0) {
            // make sure we're not dead
            if(IsAlive() && !MovementLocked()) {
                StartCoroutine(DoEmoteRoutine(emoteType));
            }
            else {
                Util.LogErrorFormat("ABORTING emote because player is dead or movement is locked");
            }
        }
        else {
            Util.LogErrorFormat("ABORTING emote for invalid emote type {0}", emoteType);
            return;
        }
    }


    public bool DoDinoDismount() {
        // Only the owning client of a riding player can dismount.
        if(photonView == null || !photonView.isMine || !IsOnDino()) {
            return false;
        }

        Vector3 dismountPosition;
        if(SelectDismountPosition(out dismountPosition)) {
            // Both rotations are the same: the body's, or facing the dismount point when there is
            // no pivot; dino health is zero without a base dino object, and the dismount is not
            // instant.
            photonView.RPC("DismountDino", PhotonTargets.All,
                                transform.position,
                                body != null && body.bodyPivot != null ?
                                    body.bodyPivot.rotation : 
                                    Quaternion.LookRotation(new Vector3(dismountPosition.x - transform.position.x, 
                                                                        0f, 
                                                                        dismountPosition.z - transform.position.z)),
                                dismountPosition,
                                body != null && body.bodyPivot != null ?
                                    body.bodyPivot.rotation : 
                                    Quaternion.LookRotation(new Vector3(dismountPosition.x - transform.position.x, 
                                                                        0f, 
                                                                        dismountPosition.z - transform.position.z)),
                                baseDinoObj != null ? baseDinoObj.health : 0f, false);
            return true;
        }
        
        return false;
    }

    protected bool SelectDismountPosition(out Vector3 pt) {
        if(body == null || body.bodyPivot == null) {
            pt = transform.position;
            return false;
        }

        // possible dismount positions
        dismountAttemptPositions[0] = transform.position - body.bodyPivot.right * ((baseDinoObj != null ? baseDinoObj.navRadius * 1.5f : 3f));
        dismountAttemptPositions[1] = transform.position + body.bodyPivot.right * ((baseDinoObj != null ? baseDinoObj.navRadius * 1.5f : 3f));
        dismountAttemptPositions[2] = transform.position - body.bodyPivot.forward * ((baseDinoObj != null ? baseDinoObj.navRadius * 1.5f : 3f));

        float sampleRadius = 3f;
        if(baseDinoObj != null) {
            sampleRadius = baseDinoObj.navRadius * 1.5f;
        }

        // go through possible dismount positions and see if one lets the player go to
        // navmesh, starting with the left side of the dino, then the right side, then 
        // the back of the dino
        NavMeshHit hit;
        foreach(Vector3 attempt in dismountAttemptPositions) {
            if(NavMeshHandler.SamplePosition(attempt, out hit, sampleRadius, E_NAV_GROUP.SMALL)) {
                // pt is set even for rejected candidates, and reset to the player position if none
                // succeeds.
                pt = hit.position;

                // A candidate counts only if the straight navmesh path from the player to it is
                // clear.
                if(!NavMesh.Raycast(transform.position, pt, out hit, NavMesh.AllAreas)) {
                    return true;
                }
            }
        }

        // okay, nothing worked
        pt = transform.position;
        return false;
    }

    [PunRPC]
    protected void DismountDino(Vector3 playerPosition, Quaternion playerRotation,
                                    Vector3 dismountPosition, Quaternion dismountRotation,
                                    float health, bool instant) {
        if(IsOnDino()) {
            // Only the owner tells the master client, so the arena hears of it once.
            if(photonView != null && photonView.isMine) {
                Arena.Current().photonView.RPC("DismountDino", PhotonTargets.MasterClient,
                        playerPosition, playerRotation, currentDino.photonView.viewID,
                        health);
            }

            // An instant dismount returns the dino to the pool at once and clears it from the
            // player and the fire effect.
            if(instant) {
                if(baseDinoObj != null) {
                    ObjectPoolManager.DestroyPooled(baseDinoObj.gameObject);
                }
                SetDino(null);
                fireEffect.SetDino(null);
            }
            else {
                DismountOverTime(playerPosition, playerRotation, dismountPosition, dismountRotation, health);
            }
        }
    }


    void DismountOverTime(Vector3 playerPosition, Quaternion playerRotation,
                            Vector3 dismountPosition, Quaternion dismountRotation,
                            float dinoHealth) {
        // Refused while mounting, dead or without a photon view.
        if(IsOnDino() && !_mounting && IsAlive() && !isDead && photonView != null) {
            StartCoroutine(DismountRoutine(playerPosition, playerRotation, dismountPosition, dismountRotation, dinoHealth));
        }
    }

    void MountOverTime(WorldDinosaur dino) {
        // Refused when already riding, mid-mount, dead or without a photon view.
        if(!IsOnDino() && !_mounting && IsAlive() && !isDead && photonView != null) {
            StartCoroutine(MountRoutine(dino, transform.position, transform.rotation, dino.transform.position, dino.transform.rotation));
            // As a dismount does, the owner tells the master that the world dino is now ridden.
            if(photonView.isMine) {
                Arena.Current().photonView.RPC("MountDino", PhotonTargets.MasterClient, photonView.viewID, dino.photonView.viewID);
            }
        }
    }


    [PunRPC]
    protected void EquipClothingWithDescriptor(string descriptorJson) {
        Clothing.ClothingComboDescriptor descriptor = JsonUtility.FromJson<Clothing.ClothingComboDescriptor>(descriptorJson);
        if(descriptor != null) {
            equipClothingWithDescriptor(descriptor);
        }
    }

    private void equipClothingWithDescriptor(Clothing.ClothingComboDescriptor descriptor) {
        StartCoroutine(WearClothingRoutine(descriptor));
    }

    [PunRPC]
    protected void EquipGunWithDescriptor(string descriptorJson, bool alreadyCarrying) {
        Weapon.WeaponDescriptor descriptor = JsonUtility.FromJson<Weapon.WeaponDescriptor>(descriptorJson);
        if(descriptor != null) {
            equipGunWithDescriptor(descriptor, alreadyCarrying);
        }
    }

    private void equipGunWithDescriptor(Weapon.WeaponDescriptor descriptor, bool alreadyCarrying) {
        StartCoroutine(EquipWeaponRoutine(descriptor, alreadyCarrying));
    }

    public void TrySwitchGun() {
        // Only the local player's own instance switches guns.
        if(this != myPlayer) {
            return;
        }

        // Picks the heaviest gun with ammo: heavy (button 2), then medium (3), then light (1),
        // else button 0.
        if(heavyDescriptor != null && heavyAmmo > 0) {
            UIManager.Instance().GunButtonPressed(2);
            return;
        }

        if(mediumDescriptor != null && mediumAmmo > 0) {
            UIManager.Instance().GunButtonPressed(3);
            return;
        }

        if(lightDescriptor != null && lightAmmo > 0) {
            UIManager.Instance().GunButtonPressed(1);
            return;
        }

        UIManager.Instance().GunButtonPressed(0);
    }

    protected void TryGrabAmmo() {
        if(IsOnDino()) {
            return;
        }

        // Searches the Pickups layer within 2 units.
        int numAmmoColliders = Physics.OverlapSphereNonAlloc(transform.position, 2f, ammoColliders, 1 << LayerMask.NameToLayer("Pickups"));
        if(numAmmoColliders > ammoColliders.Length) {
            numAmmoColliders = ammoColliders.Length;
        }

        // One pickup may own several colliders; the set makes each pickup tried once per call.
        grabbedAmmoPickups.Clear();

        for(int i = 0; i < numAmmoColliders; i++) {
            AmmoPickup p;
            if(Arena.TryGetAmmoPickupFromCollider(ammoColliders[i], out p) && p != null) {
                if(!grabbedAmmoPickups.Contains(p)) {
                    TryGetAmmo(p);
                    grabbedAmmoPickups.Add(p);
                }
            }
        }
    }

    public void RegisterDinosaurForPrompt(WorldDinosaur dino) {
        // An owned player with AiPhotonViewId() non-negative is cast to AIPlayer and asks the
        // master to mount directly, with no prompt.
        if(photonView.isMine && AiPhotonViewId() >= 0) {
            if(dino != null && dino.photonView != null && ( ( AIPlayer )this ).TargetingDino() ) {
                dino.photonView.RPC("Mount", PhotonTargets.MasterClient, photonView.viewID);
            }
            return;
        }

        // Only an owned player with AiPhotonViewId() negative tracks dinos for the prompt.
        if(!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }

        if(dino == null || dino.dinoType == WorldDinosaur.Type.NONE) {
            return;
        }

        WorldDinosaur oldBest = null;
        WorldDinosaur newBest = null;

        // The nearest dino is taken before the list changes, so a change of nearest can be
        // detected.
        if(proximalDinos.Count > 0) {
            oldBest = proximalDinos[0];
        }

        // since we never keep track of distance to target, re-sorting
        // is necessary each time this is added
        if(!proximalDinos.Contains(dino)) { 
            proximalDinos.Add(dino);
        }

        // Nearest first by squared distance; squaring keeps the same order without square roots.
        proximalDinos.Sort(new System.Comparison<WorldDinosaur>((d1, d2) => {
            float d1sqr = Vector3.SqrMagnitude(d1.transform.position - transform.position);
            float d2sqr = Vector3.SqrMagnitude(d2.transform.position - transform.position);
            return d1sqr.CompareTo(d2sqr);
        }));

        if(proximalDinos.Count > 0) {
            newBest = proximalDinos[0];
        }

        // update ui if the newly sorted dino is not the same as the previously first dino
        if(!IsOnDino() && oldBest != newBest && newBest != null) {
            UIManager.Instance().SetDinoPrompt(newBest);
        }
    }

    public void DeregisterDinosaurForPrompt(WorldDinosaur dino) {
        if(!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }

        if(dino == null || dino.dinoType == WorldDinosaur.Type.NONE) {
            return;
        }

        WorldDinosaur oldBest = null;
        WorldDinosaur newBest = null;

        if(proximalDinos.Count > 0) {
            oldBest = proximalDinos[0];
        }

        // since we never keep track of distance to target, re-sorting
        // is necessary each time this is removed
        if(proximalDinos.Contains(dino)) { 
            proximalDinos.Remove(dino);
        }

        proximalDinos.Sort(new System.Comparison<WorldDinosaur>((d1, d2) => {
            float d1sqr = Vector3.SqrMagnitude(d1.transform.position - transform.position);
            float d2sqr = Vector3.SqrMagnitude(d2.transform.position - transform.position);
            return d1sqr.CompareTo(d2sqr);
        }));

        if(proximalDinos.Count > 0) {
            newBest = proximalDinos[0];
        }

        // update ui if the newly sorted dino is not the same as the previously first dino
        if(!IsOnDino() && oldBest != newBest) {
            UIManager.Instance().SetDinoPrompt(newBest);
        }
    }

    public void RegisterClothingForComparison(ClothingPickup clothingPickup) {
        if(!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }

        if(clothingPickup == null || clothingPickup.descriptor == null) {
            return;
        }

        // Pickups are tracked per clothing type, with a list created the first time a type is
        // seen.
        if(!proximalClothingPickups.ContainsKey(clothingPickup.descriptor.type)) {
            proximalClothingPickups.Add(clothingPickup.descriptor.type, new List<ClothingPickup>());
        }

        List<ClothingPickup> pickups = proximalClothingPickups[clothingPickup.descriptor.type];

        ClothingPickup oldBest = null;
        ClothingPickup newBest = null;

        if(pickups.Count > 0) {
            oldBest = pickups[0];
        }

        // since we never keep track of distance to target, re-sorting
        // is necessary each time this is added
        if(!pickups.Contains(clothingPickup)) { 
            pickups.Add(clothingPickup);
        }

        pickups.Sort(new System.Comparison<ClothingPickup>((p1, p2) => {
            float p1sqr = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2sqr = Vector3.SqrMagnitude(p2.transform.position - transform.position);
            return p1sqr.CompareTo(p2sqr);
        }));

        if(pickups.Count > 0) {
            newBest = pickups[0];
        }

        // update ui if the newly sorted pickup is not the same as the previously first pickup
        if(oldBest != newBest && newBest != null) {
            // Shows the new nearest pickup for its type, or null while riding.
            UIManager.Instance().SetClothingComparison(clothingPickup.descriptor.type, IsOnDino() ? 
                                                            null : newBest);
        }
    }
}
