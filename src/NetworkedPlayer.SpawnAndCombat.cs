/*
 * Runs a player avatar's networked life cycle over Photon: it builds the body from a JSON setup,
 * spawns, takes hits, dies and drops loot. SetUpPlayer has to run before most of the rest, because
 * SpawnRPC waits until a body exists and many steps skip work when the body is null. Only the
 * owning client decides spawns and damage: Spawn and the second half of HitCheck and MeleeHitCheck
 * run where photonView.isMine, then broadcast SpawnRPC or Die so every client updates its copy.
 * The hasSpawned and isDead flags gate repeat spawns and repeat death handling. On death the owner
 * fills a crate with the player's gear and asks the arena to drop it.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine;
using System;
using Photon;
using System.Linq;

public partial class NetworkedPlayer : Photon.PunBehaviour { 

    #region NetworkPlayerSetup

    /// <summary>
    /// RPC that builds this player's visible body from a JSON-serialized PlayerSetupInfo; show
    /// decides whether the body stays visible once built.
    /// </summary>
    [PunRPC]
    protected void SetUpPlayer(string jsonSetup, bool show) {
        PlayerSetupInfo playerSetupInfo = JsonUtility.FromJson<PlayerSetupInfo>(jsonSetup);
        // A null parse leaves headId at its previous value, and the body is still built from it
        // below.
        if(playerSetupInfo != null) {
            this.headId = playerSetupInfo.headId;
            // Only the owning client's non-AI player (AiPhotonViewId negative) writes the static
            // head id, so AI players owned by the same client never overwrite it.
            if(photonView.isMine && this.AiPhotonViewId() < 0) {
                NetworkedPlayer.staticHeadId = this.headId;
            }

            // AI players take their display name from the setup data, while human players use
            // their Photon nickname.
            if(this is AIPlayer) {
                (this as AIPlayer).fakeName = playerSetupInfo.name;
                this.name = playerSetupInfo.name;
            }
            else {
                this.name = photonView.owner.NickName;
            }
        }
        // Order matters: the head is created first, the body is built from it and rigged to it,
        // then the body is placed at and parented under this transform before visibility is
        // initialised.
        Head head = Head.Create(headId);
        this.body = head.CreateBody();
        this.body.RigHead(head);
        this.body.transform.position = transform.position;
        this.body.transform.parent = transform;
        this.body.InitVisibility();
        ShadowsManager.CreateShadow(this.body.bodyPivot.GetComponentInChildren<Renderer>(true), true, 0.5f);
        // Reparenting the fire effect onto the body pivot makes it turn with the body rather than
        // the root transform.
        fireEffect.transform.parent = body.bodyPivot;

        rightArmTransform = body.RightArmPivot();

        // The emote index is only used when it falls inside emoteEffects; for example, with three
        // effects only 0, 1 and 2 are accepted, so -1 means no emote.
        if (playerSetupInfo.emoteType >= 0 && playerSetupInfo.emoteType < emoteEffects.Length) {
            selectedEmote = playerSetupInfo.emoteType;
            emoteEffect = body.RigEmoteEffect(emoteEffects[playerSetupInfo.emoteType]);
        }

        StartCoroutine(LockHealthBar(head.transform));

        body.RigAimUpPivot();

        // Every player starts holding the melee weapon.
        equipGunWithDescriptor(meleeDescriptor, true);

        if (!show) {
            Hide();
        }

        // The player list is refreshed only when a UI manager exists.
        if(UIManager.Instance() != null)
            UIManager.Instance().RefreshPlayerList(MatchManager.Instance().ScoresList());

        if (body != null) {
            fireEffect.SetAttackOrigin(body.attackTransform);
        }
        // Colliders are registered last, after the body and weapon exist.
        RegisterColliders();
    }
    #endregion
    
    /// <summary>
    /// Waits one frame, then yields each frame until the target transform is destroyed, and then
    /// ends.
    /// </summary>
    IEnumerator LockHealthBar(Transform target) {
        yield return null;
        while(target) {
            yield return null;
        }
    }

    #region Others
    public Body GetBody() {
        return body;
    }

    /// <summary>
    /// A player who joins late is sent this avatar's current pose and weapon type directly, but
    /// only if it has already spawned and is still alive; SendOutgoingCommands flushes both RPCs at
    /// once instead of waiting for the next send cycle.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        if(hasSpawned && !isDead) {
            photonView.RPC("SpawnRPC", newPlayer, transform.position, (body != null && body.bodyPivot != null) ? body.bodyPivot.rotation : Quaternion.identity);
            photonView.RPC("SetWeaponType", newPlayer, (int) weaponType);
            PhotonNetwork.SendOutgoingCommands();
        }
    }

    /// <summary>
    /// Counts master client changes over the lifetime of this object.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMaster) {
        base.OnMasterClientSwitched(newMaster);

        masterClientsSwitched++;
    }

    IEnumerator StopAudioSource(AudioSource a) {
        yield return new WaitForSeconds(a.time - a.time % 60);
        a.Stop();
    }
    #endregion

    #region Spawning
    /// <summary>
    /// RPC that picks a random yaw for the spawn facing on every receiver, but only the owner
    /// actually spawns; other clients wait for the owner's SpawnRPC.
    /// </summary>
    [PunRPC]
    protected void DoSpawn() {
        spawnRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
        if(photonView != null && photonView.isMine) {
            Spawn();
        }
    }

    /// <summary>
    /// Only the owner acts on this RPC; the local human player and other owned players store the
    /// position through different setters.
    /// </summary>
    [PunRPC]
    protected void DoSpawnWithPosition(Vector3 pos) {
        if (photonView != null && photonView.isMine) {
            if(this == myPlayer) {
                SetMySpawnPosition(pos);
            } else {
                SetSpawnPosition(pos);
            }
            // Faces the player toward the world origin on the horizontal plane; for example, pos
            // (10, 0, 0) gives a look direction of (-10, 0, 0), facing along -x.
            spawnRotation = Quaternion.LookRotation(new Vector3(-pos.x,0,-pos.z));
            Spawn();
        }
    }

    /// <summary>
    /// Backup for the death crate: two seconds after it starts, if the player is alive and has no
    /// crate, it creates one half a unit above the player with random yaw and hands the crate's
    /// view to this player's owner.
    /// </summary>
    IEnumerator GuaranteeCrate() {
        yield return new WaitForSeconds(2f);
        if(hasSpawned && !isDead && crate == null) {
            crate = PrefabFactory.Instance.CreateCrate(transform.position + Vector3.up * 0.5f, Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0));
            base.StartCoroutine(WaitThenGiveName(crate));
            crate.photonView.TransferOwnership(photonView.ownerId);
            crate.SetMasterOwnerInfo(photonView.owner);
        }
    }

    /// <summary>
    /// Owner-side spawn; it returns at once if the player has already spawned or is dead, so a
    /// second call while alive does nothing.
    /// </summary>
    protected virtual void Spawn() {
        if (hasSpawned || isDead)
            return;
        if (hasSpawned && !isDead)
            return;

        // The crate backup is scheduled only by the owner and only when no crate exists yet.
        if (photonView.isMine && crate == null)
            StartCoroutine(GuaranteeCrate());

        // The local human player starts the match, uses up the one-time bonus gun key if it was
        // granted, and moves to mySpawnPosition; every other owned player uses nextSpawnPosition.
        if (photonView.isMine && AiPhotonViewId() < 0) {
            MatchManager.Instance().ForceMatchStarted();
            if (receivedBonusGun)
                PlayerPrefs.DeleteKey("StartBonusDescriptor");
            transform.position = mySpawnPosition;
            UIManager.Instance().ShowMiniMap();
            
        }
        else {
            transform.position = nextSpawnPosition;
        }

        // Head, body and legs pivots are all snapped to spawnRotation together, but only when all
        // three exist.
        if ((body != null && body.legsPivot != null && body.bodyPivot != null && body.headPivot != null)) {
            body.headPivot.rotation = body.bodyPivot.rotation = body.legsPivot.rotation = spawnRotation;
        }

        if (body != null && body.legsPivot != null) {
            // The leg direction target is reset to match the new facing, so the legs don't turn
            // back toward an old heading.
            targetLegDirection = body.legsPivot.forward;
        }

        if (photonView != null) {
            // Remote copies receive nextSpawnPosition and spawnRotation through SpawnRPC, flushed
            // right away.
            photonView.RPC("SpawnRPC", PhotonTargets.Others, nextSpawnPosition, spawnRotation);
            PhotonNetwork.SendOutgoingCommands();
        }

        hasSpawned = true;
        isDead = false;
        PhotonNetwork.FetchServerTimestamp();

        // Movement and attack offsets, the move direction and lastPos are cleared so no motion
        // from before the spawn carries over.
        moveOffset = attackOffset = Vector3.zero;
        moveDirection = Vector3.zero;
        lastPos = transform.position;

        if( UIManager.Instance() != null && this == myPlayer) {
            UIManager.Instance().HideStartPanel();
        }
        Show();
        if (!(this is AIPlayer)) {
            StartCoroutine(WaitThenCapture(1f));
        }

        if (photonView != null) {
            PhotonNetwork.SendOutgoingCommands();
        }

        // The synced position and rotation start from the new pose; identity is used when the body
        // pivot is missing.
        syncedPosition = transform.position;
        if(body != null && body.bodyPivot != null) {
            syncedBodyRotation = body.bodyPivot.rotation;
        }
        else {
            syncedBodyRotation = Quaternion.identity;
        }

        AnimTransition(AnimationState.IDLE, false);
        HealthUI.SetTrigger("FadeIn");
    }

    IEnumerator WaitThenCapture(float waitTime) {
        yield break;
    }

    [PunRPC]
    protected void SetWeaponType(int wt) {
    }

    /// <summary>
    /// Polls each frame for the body to exist, counting timeout down by frame time; if it doesn't
    /// appear within timeout seconds the spawn is dropped without retry.
    /// </summary>
    IEnumerator WaitThenSpawnRPC(Vector3 position, Quaternion rotation, float timeout) {
        while(body == null) {
            yield return null;
            timeout -= Time.deltaTime;
            if(timeout < 0) {
                yield break;
            }
        }
        SpawnRPC(position, rotation);
    }

    /// <summary>
    /// RPC receiver for a spawn. If the body has not been built yet, it retries for up to five
    /// seconds through WaitThenSpawnRPC.
    /// </summary>
    [PunRPC]
    protected void SpawnRPC(Vector3 position, Quaternion rotation) {
        if(body == null) {
            StartCoroutine(WaitThenSpawnRPC(position, rotation, 5f));
            return;
        }
        // Only remote copies apply the sent pose and state; the owner already set these in Spawn.
        if (!photonView.isMine) {
            transform.position = position;
            syncedPosition = position;
            if (body.bodyPivot != null) {
                body.bodyPivot.rotation = rotation;
            }
            syncedBodyRotation = rotation;
            if (body.legsPivot != null && body.bodyPivot != null && body.headPivot != null) {
                body.headPivot.rotation = body.bodyPivot.rotation = body.legsPivot.rotation = rotation;
            }
            if (body.legsPivot != null) {
                targetLegDirection = body.legsPivot.forward;
            }

            hasSpawned = true;
            isDead = false;

            moveDirection = Vector3.zero;
            lastPos = transform.position;

            AnimTransition(AnimationState.IDLE, false);

            HealthUI.SetTrigger("FadeIn");
        }

        // Show runs on both owner and remote copies.
        Show();
    }
    #endregion
    /// <summary>
    /// RPC run on every client when a player dies. Zone effects are cleared, any mount is
    /// dismounted, the animator is stopped and dropped weapons are recycled before the one-time
    /// death handling.
    /// </summary>
    [PunRPC]
    public void Die(Vector3 direction, float damage) {
        PlayOutOfZoneEffect(-1);
        zoneDamage0.gameObject.SetActive(false);
        zoneDamage1.gameObject.SetActive(false);
        zoneDamage2.gameObject.SetActive(false);

        // Only the owner sends the dismount, passing the dino's remaining health, or 1 when there
        // is no base dino object, so the mount is sent to every client only once.
        if (photonView.isMine && photonView != null && IsOnDino() && currentDino.photonView != null) {
            photonView.RPC("DismountDino", PhotonTargets.All, transform.position, (body != null && body.bodyPivot != null) ? body.bodyPivot.rotation : Quaternion.identity, transform.position, Quaternion.identity, (baseDinoObj != null) ? baseDinoObj.health : 1f, true);
        }

        if(animator != null) {
            animator.enabled = false;
        }

        // Body weapons with no descriptor, or whose descriptor has a world counterpart id of 0 or
        // more, are recycled; this runs on every call, even when the player is already dead.
        if (body != null) {
            var weapons = body.GetComponentsInChildren<Weapon>();
            for (int i = 0; i < weapons.Length; i++)  {
                var w = weapons[i];
                if (w.descriptor == null || w.descriptor.worldCounterpartId >= 0) {
                    w.Recycle();
                }
            }
        }
        

        // isDead is set at once, so a second Die RPC for the same death skips sounds, ragdoll and
        // loot.
        if (!isDead) {
            isDead = true;
            // End-of-life screen handling runs for the owner's non-AI player, or whenever this is
            // myPlayer.
            if(photonView != null && photonView.isMine && AiPhotonViewId() < 0 || (myPlayer != null && this == myPlayer)) {
                // In deathmatch and AR modes the screen is covered, the match-over menu is filled
                // and the game ends after three seconds; in other modes the player spectates after
                // three seconds while the match waits for the team to die.
                if (MatchManager.Instance().gameType == GameType.DEATHMATCH || MatchManager.Instance().gameType == GameType.AR) {
                    UIManager.Instance().CoverScreen();

                    MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingPlayers(), MatchManager.Instance().TotalPlayers());

                    StartCoroutine(WaitThenEndGame(3f, -1));
                }
                else {
                    StartCoroutine(WaitThenSpectate(3f));
                    MatchManager.Instance().WaitForTeamToDie(teammates);
                }
            }
            if (this.IsFemale()) {
                SoundManager.PlaySoundAt(GameSound.Gameplay_Player_DieFemale, transform.position, 1f);
            }
            else {
                SoundManager.PlaySoundAt(GameSound.Gameplay_Player_Die, transform.position, 1f);
            }
            // Ragdoll speed grows with damage: InverseLerp maps 0 to 0.8 onto 0 to 1, clamped to
            // 0.1 to 1, then Lerp maps that to 0.5 to 10. For example, damage 0.4 gives 0.5, so
            // the speed is 0.5 + 9.5 * 0.5 = 5.25; damage 0 gives 1.45, and damage 0.8 or more
            // gives 10.
            DropRagdoll(direction.normalized * Mathf.Lerp(0.5f, 10f, Mathf.Clamp(Mathf.InverseLerp(0f, 1f / 1.25f, damage), 0.1f, 1f)));

            // All weapons anywhere under the player are recycled here, not only those on the body.
            var weapons = GetComponentsInChildren<Weapon>();
            for (int i = 0; i < weapons.Length; i++) {
                weapons[i].Recycle();
            }


            DieStuff(true);

            

            if (this is AIPlayer) {
                (this as AIPlayer).DoDie();
            }
            
            // The local player's clothing and gun descriptors are saved before the loot loop
            // below.
            if (this == myPlayer) {
                myClothingDescriptors = ClothingDescriptors();
                myGunDescriptors = GunDescriptors();
            }
            // Only the owner fills the crate, and only if the player had spawned, so each item is
            // added once; every AddPickup goes to all clients.
            if (photonView.isMine && hasSpawned) {
                CratePickup cp = Crate();
                if(cp != null) {
                    bool droppedHealthPack = false;
                    // The default melee weapon is never dropped; every other equipped slot adds
                    // its world counterpart id.
                    if(meleeDescriptor != null && meleeDescriptor != Weapon.defaultDescriptor)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, meleeDescriptor.worldCounterpartId);
                    if(lightDescriptor != null)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, lightDescriptor.worldCounterpartId);
                    if(mediumDescriptor != null)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, mediumDescriptor.worldCounterpartId);
                    if(heavyDescriptor != null)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, heavyDescriptor.worldCounterpartId);
    
                    if(headDescriptor != null)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, headDescriptor.worldCounterpartId);
                    if(faceDescriptor != null)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, faceDescriptor.worldCounterpartId);
                    if(bodyDescriptor != null)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, bodyDescriptor.worldCounterpartId);
                    if(legsDescriptor != null)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, legsDescriptor.worldCounterpartId);
                    if(feetDescriptor != null)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, feetDescriptor.worldCounterpartId);
                    if(backpackDescriptor != null)
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, backpackDescriptor.worldCounterpartId);

                    

                    // Health packs move one at a time from the front of the id list until either
                    // the count or the list runs out; for example, 2 packs with 3 ids drop 2 and
                    // leave 1 id.
                    while(healthPacks > 0 && healthPickupIds.Count > 0) {
                        int hpId = healthPickupIds[0];
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, hpId);
                        healthPacks--;
                        healthPickupIds.Remove(hpId);
                        droppedHealthPack = true;
                    }
                    // Grenades drain the same way, limited by both the count and the id list.
                    while(grenades > 0 && grenadePickupIds.Count > 0) {
                        int gnId = grenadePickupIds[0];
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, gnId);
                        grenades--;
                        grenadePickupIds.Remove(gnId);
                    }

                    // A player who dropped no health pack still drops the single health item when
                    // healthDropId is set.
                    if(!droppedHealthPack && healthDropId != -1) {
                        Util.LogFormat("Player {0} dropping health in crate", name);
                        cp.photonView.RPC("AddPickup", PhotonTargets.All, healthDropId);
                    }


                    // The crate is told which ammo types to hold from which gun slots are filled.
                    crate.photonView.RPC("SetAmmo", PhotonTargets.All, lightDescriptor != null, mediumDescriptor != null, heavyDescriptor != null);
                    
                    // The arena drops the crate half a unit above the body with random yaw, naming
                    // it by the crate's view id.
                    Arena.Current().photonView.RPC("DropCratePickup", PhotonTargets.All, transform.position + Vector3.up * 0.5f, Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), cp.photonView.viewID);
                }
            }
        }
        // The fire effect is stopped and disabled on every call, outside the isDead guard.
        if (fireEffect != null) {
            fireEffect.StopEffect();
            fireEffect.enabled = false;
        }

        Hide();
        // The player is hidden and removed from the match every time Die runs.
        MatchManager.Instance().RemoveNetworkedPlayer(this);
    }

    /// <summary>
    /// After the delay, spectates a random player unless the match is deathmatch.
    /// </summary>
    IEnumerator WaitThenSpectate(float waitTime) {
        yield return new WaitForSeconds(waitTime);
        if(MatchManager.Instance().gameType != GameType.DEATHMATCH)
            SpectateRandomPlayer();
    }

    /// <summary>
    /// Lowers time scale by 23 per unscaled second; at 60 frames per second that is about 0.38 a
    /// frame, so time goes from 1 to 0 in about three frames. The physics step is scaled with it,
    /// and both are pinned at 0 at the end.
    /// </summary>
    IEnumerator SlowTimeScaleThenEnd() {
        while(Time.timeScale > 0f) {
            Time.timeScale -= 23f * Time.unscaledDeltaTime;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            yield return null;
        }
        Time.timeScale = 0f;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
    }

    /// <summary>
    /// Death cleanup that subclasses can override: returns animation to idle and stops the fire
    /// effect's coroutines.
    /// </summary>
    protected virtual void DieStuff(bool destroy = false) {
        
        AnimTransition(AnimationState.IDLE, false);
        if (fireEffect != null)
            fireEffect.StopAllCoroutines();
    }

    /// <summary>
    /// Waits one frame, stops the particle system, clears it if asked, then deactivates its object.
    /// </summary>
    IEnumerator StopParticleSystem(ParticleSystem p, bool clearParticles) {
        yield return null;
        p.Stop();
        if (clearParticles) {
            p.Clear();
        }
        p.gameObject.SetActive(false);
    }

    /// <summary>
    /// RPC that adds coins to the static match-over tally, but only on the owner's non-AI player.
    /// </summary>
    [PunRPC]
    protected void GiveCoins(int numCoins) {
        if(photonView.isMine && AiPhotonViewId() < 0)
            MenuMatchOverMP.coinsCollected += numCoins;
    }

    /// <summary>
    /// Ignored for dead players and for amounts of zero or less. Clamping with the current value as
    /// the floor means health never drops here; for example, 80 plus 30 with a maximum of 100 gives
    /// 100.
    /// </summary>
    public void AddHealth(float amount) {
        if(isDead || amount <= 0) {
            return;
        }
        health = Mathf.Clamp(health + amount, health, maxHealth);
        healthTarget = Mathf.Clamp(healthTarget + amount, healthTarget, maxHealth);
    }

    /// <summary>
    /// While riding a living dino, the dino takes the hit first. If it dies, the rider takes no
    /// damage and everyone is told to dismount with 0 dino health; if it survives, the rider takes
    /// whatever damage is left over. Without a dino, the full damage passes through.
    /// </summary>
    protected float DoDinoDamage(float baseDamage) {
        if(IsOnDino() && baseDinoObj.health > 0f) {
            float remainingBaseDamage;
            if (baseDinoObj.Damage(baseDamage, out remainingBaseDamage)) {
                //dino is dead
                photonView.RPC("DismountDino", PhotonTargets.All, transform.position, (body != null && body.bodyPivot != null) ? body.bodyPivot.rotation : Quaternion.identity, transform.position, (body != null && body.bodyPivot != null) ? body.bodyPivot.rotation : Quaternion.identity, 0f, false);
                return 0f;
            }
            else {
                return remainingBaseDamage;
            }
        }
        return baseDamage;
    }

    /// <summary>
    /// Ranged hit RPC. Every client plays the hit reaction and flash, but only the owner changes
    /// health, so damage is applied once.
    /// </summary>
    [PunRPC]
    protected virtual void HitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, Weapon.Effect weaponEffect) {
        // The AR multiplier is applied before the dead check.
        if (ArMatchManager.inArMode) {
            damage = damage * arDamageMultiplier;
        }

        if (isDead)
            return;

        if (body != null) {
            // The body reaction always uses a fixed 100, not the damage value.
            body.TakeDamage(100f, hitDirection);
        }

        // The hit flash is shown only on other players, and fireEffect can limit how often it
        // shows.
        if (this != myPlayer) {

            if (fireEffect == null || fireEffect.CanShowFlash()) {
                VisibilityController.AddFlash(this, transform.position, 0.1f, 0.03f);
                if (fireEffect != null) {

                    fireEffect.LimitFlash();
                }
            }
        }

        // Everything below runs only on the owning client.
        if (!photonView.isMine)
            return;

        damage = DoDinoDamage(damage);

        SlowRunSpeed();

        ApplyWeaponEffect(weaponEffect, shooterId, shooterAiPhotonViewId);
        

        // A human shooting an AI gets more damage on low difficulty and in a tutorial. For
        // example, damage 10 against an AI becomes 15, then 45 with a tutorial, then 36 after a
        // damageResistance of 0.2.
        if (this is AIPlayer && shooterAiPhotonViewId < 0 && GameController.difficulty < Difficulty.MEDIUM) {
            damage = damage * 1.5f;
        }

        if(this is AIPlayer && shooterAiPhotonViewId < 0 && TutorialManager.Current() != null) {
            damage = damage * 3f;
        }

        damage *= 1f - damageResistance;

        lastHitDirection = hitDirection;
        // avgDmg adds up damage across hits and is sent with Die, where it sets the ragdoll speed.
        avgDmg += damage;
        
        // Camera shake applies only to the owner's human player.
        if (photonView.isMine && AiPhotonViewId() < 0)
            UIManager.Instance().ShakeCamera(0.5f, 0.3f);
        health -= damage;
        healthTarget -= damage;
        HurtSound();
        lastHitTime = Time.time;
        // At zero health, both health values are pinned to 0 and Die is broadcast before the kill
        // is reported.
        if (health <= 0f) {
            health = 0f;
            healthTarget = 0f;

            photonView.RPC("Die", PhotonTargets.All, lastHitDirection, avgDmg);

            // ReportKill is sent only when the shooter's view can be found. AI shooters and AI
            // victims are credited to the master client; human ones to their view's owner.
            PhotonView hittingPlayer = PhotonView.Find(shooterId);
            if (hittingPlayer != null && MatchManager.Instance() != null)
                MatchManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All, shooterAiPhotonViewId < 0 ? hittingPlayer.owner : PhotonNetwork.masterClient,shooterAiPhotonViewId, AiPhotonViewId() >= 0 ? PhotonNetwork.masterClient : photonView.owner, AiPhotonViewId(), (int) Scoreboard.ScoreType.KILL);
        }
        else {
            // Non-lethal hits are reported outside deathmatch.
            if(MatchManager.Instance().gameType != GameType.DEATHMATCH) {
                ReportHit(shooterId);
            }
        }

        // Flushes the RPCs at once.
        PhotonNetwork.SendOutgoingCommands();
    }

    /// <summary>
    /// Melee version of HitCheck, with the same owner-only damage path, plus a hit effect and a
    /// bite sound for dino attacks.
    /// </summary>
    [PunRPC]
    protected virtual void MeleeHitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, int effectType, Weapon.Effect weaponEffect) {
        if(ArMatchManager.inArMode) {
            damage = damage * arDamageMultiplier;
        }

        if (isDead)
            return;

        // The effect is placed by converting hitPosition from this player's local space to world
        // space.
        Singleton<EffectsManager>.Instance.CreateEffect((E_EFFECTTYPE) effectType, transform.TransformPoint(hitPosition), Quaternion.identity, this);

        if (body != null) {
            body.TakeDamage(100f, hitDirection);
        }

        if (this != myPlayer) {
            
            if(fireEffect == null || fireEffect.CanShowFlash()) {
                VisibilityController.AddFlash(this, transform.position, 0.1f, 0.03f);
                if(fireEffect != null) {
                    fireEffect.LimitFlash();
                }
            }
        }

        if (!photonView.isMine)
            return;

        damage = DoDinoDamage(damage);

        SlowRunSpeed();

        ApplyWeaponEffect(weaponEffect, shooterId, shooterAiPhotonViewId);
        

        if (this is AIPlayer && shooterAiPhotonViewId < 0 && GameController.difficulty < Difficulty.MEDIUM) {
            damage = damage * 1.5f;
        }

        if(this is AIPlayer && shooterAiPhotonViewId < 0 && TutorialManager.Current() != null) {
            damage = damage * 3f;
        }


        damage *= 1f - damageResistance;

        lastHitDirection = hitDirection;
        avgDmg += damage;

        if(photonView.isMine && AiPhotonViewId() < 0)
            UIManager.Instance().ShakeCamera(0.5f, 0.3f);

        health -= damage;

        healthTarget -= damage;

        // Dino attacks also play the bite sound.
        HurtSound(weaponEffect == Weapon.Effect.DINO);

        lastHitTime = Time.time;

        if (health <= 0f) {
            health = 0f;
            healthTarget = 0f;

            photonView.RPC("Die", PhotonTargets.All, lastHitDirection, avgDmg);

            PhotonView hittingPlayer = PhotonView.Find(shooterId);
            if (hittingPlayer != null && MatchManager.Instance() != null)
                MatchManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All, shooterAiPhotonViewId < 0 ? hittingPlayer.owner : PhotonNetwork.masterClient, shooterAiPhotonViewId, AiPhotonViewId() >= 0 ? PhotonNetwork.masterClient : photonView.owner, AiPhotonViewId(), (int) Scoreboard.ScoreType.KILL);
        }
        else {
            if (MatchManager.Instance().gameType != GameType.DEATHMATCH) {
                ReportHit(shooterId);
            }
        }
        PhotonNetwork.SendOutgoingCommands();
    }

    /// <summary>
    /// Hits from the same shooter are reported to the master at most once every two seconds; a hit
    /// from a different shooter is reported at once and restarts the window.
    /// </summary>
    protected void ReportHit(int hittingPlayerId) {
        if(hittingPlayerId == lastReportedHittingPlayerId && Time.time < lastHitReportTime + 2f) {
            return;
        }
        MatchManager.Instance().photonView.RPC("ReportHit", PhotonTargets.MasterClient, photonView.viewID, hittingPlayerId);
        lastReportedHittingPlayerId = hittingPlayerId;
        lastHitReportTime = Time.time;
    }

    public virtual void InformOfAttackedTeammate(NetworkedPlayer attacker) {
        return;
    }

    public virtual void InformOfAttackingTeammate(NetworkedPlayer target) {
        return;
    }

    /// <summary>
    /// Pain sounds play only on the owner's human player, with a random half-second to 1.5-second
    /// gap between them; the bite sound skips both checks.
    /// </summary>
    private void HurtSound(bool isDino = false) {
        if(Time.time >= nextHurtSound && photonView.isMine && AiPhotonViewId() < 0) {

            if (this.IsFemale()) {
                SoundManager.PlaySoundAt((UnityEngine.Random.Range(0, 2) == 0 ? GameSound.Gameplay_Player_PainFemale_1 : GameSound.Gameplay_Player_PainFemale_2), transform.position, 1f);
            }
            else {
                SoundManager.PlaySoundAt((UnityEngine.Random.Range(0, 2) == 0 ? GameSound.Gameplay_Player_Pain_1 : GameSound.Gameplay_Player_Pain_2), transform.position, 1f);
            }

            nextHurtSound = Time.time + UnityEngine.Random.Range(0.5f, 1.5f);
        }

        if(isDino) {
            SoundManager.PlaySoundAt(GameSound.Gameplay_Bite, transform.position, 1f);
        }
    }

    /// <summary>
    /// RPC that starts the fire effect and switches the body to its shooting head.
    /// </summary>
    [PunRPC]
    protected void StartFireEffect() {
        fireEffect.StartEffect();
        if(body != null) {
            body.ShowShootingHead();
        }
    }

    /// <summary>
    /// RPC that stops the fire effect and restores the normal head.
    /// </summary>
    [PunRPC]
    protected void StopFireEffect() {
        fireEffect.StopEffect();
        if (body != null) {
            body.ShowNormalHead();
        }
    }

    /// <summary>
    /// Local attack trigger; does nothing when the player is dead, has no fire effect or has
    /// movement locked.
    /// </summary>
    public void FireOneOffAttack() {
        if (!IsAlive() || fireEffect == null)
            return;
        if(MovementLocked()) {
            return;
        }
        if (fireEffect.GetOneOffAttackParameters(out oneOff_origin, out oneOff_direction, out numOneOffBursts)) {
            if(photonView != null) {
                // The attack direction sent is the body's facing when a body pivot exists,
                // otherwise the direction the effect computed.
                photonView.RPC("DoOneOffAttack", PhotonTargets.All, oneOff_origin, (body != null && body.bodyPivot != null ? body.bodyPivot.forward : oneOff_direction), numOneOffBursts);
            }
            numFailedOneOffAttacks = 0;
        }
        else {
            // Failed attacks are counted only when not riding a dino. After three failures in a
            // row, the player switches guns if it holds no weapon, or a non-melee weapon with no
            // ammo; then the count resets.
            if (!IsOnDino()) {

                if(currentWeaponDescriptor != null && !CheckAmmo(currentWeaponDescriptor.type)) {
                    UIManager.Instance().DidDryFire(currentWeaponDescriptor.type);
                }
                numFailedOneOffAttacks++;
                if (numFailedOneOffAttacks >= 3) {
                    if (currentWeaponDescriptor == null || (currentWeaponDescriptor.type != Weapon.Type.MELEE && !CheckAmmo(currentWeaponDescriptor.type))) {
                        TrySwitchGun();
                    }
                    
                    numFailedOneOffAttacks = 0;
                }
            }
        }
    }

    /// <summary>
    /// RPC that turns the body to face the attack direction on the horizontal plane before firing;
    /// for example, (1, 1, 0) becomes (1, 0, 0).
    /// </summary>
    [PunRPC]
    protected void DoOneOffAttack(Vector3 origin, Vector3 direction, int numBursts) {
        if (fireEffect != null) {
            if(body != null && body.bodyPivot != null) {
                body.bodyPivot.forward = new Vector3(direction.x, 0, direction.z).normalized;
            }
            fireEffect.DoOneOffAttack(numBursts);
        }
    }

    IEnumerator WaitAndSpawn(float waitTime) {
        yield return new WaitForSeconds(waitTime);
    }

    /// <summary>
    /// Builds a ragdoll at the player's pose and moves the body into it with the given velocity.
    /// </summary>
    protected void DropRagdoll(Vector3 velocity) {

        if (body == null)
            return;
        GameObject ragdoll = PrefabFactory.Instance.CreateRagdoll();
        if (ragdoll != null) {
            ragdoll.transform.position = transform.position;
            ragdoll.transform.rotation = transform.rotation;

            body.Ragdollify(ragdoll.transform, velocity);

            if (MatchManager.Instance() != null) {
                // Parenting to the match manager keeps the ragdoll's world pose, since SetParent
                // is called with true.
                ragdoll.transform.SetParent(MatchManager.Instance().transform, true);
            }
            // Ragdolls of remote and AI-controlled players are destroyed after 4 to 5 seconds; the
            // owner's human ragdoll stays.
            if (!photonView.isMine || AiPhotonViewId() >= 0) {
                Destroy(ragdoll, UnityEngine.Random.Range(4f, 5f));
            }
        }
    }
}
