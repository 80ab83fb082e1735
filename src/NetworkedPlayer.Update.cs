/*
 * Runs a networked player's per-frame behaviour and its Photon state sync: it serializes position,
 * health, ammo, team and spawn data, and keeps teammates and their spawn markers in a shared
 * order. It also applies play-area damage, heals over time, poses the body and legs, drives
 * animator triggers and performs melee lunges. Update calls the teammate and spawn checks first;
 * for living players it then runs owner-only movement, health and zone logic, or synced movement
 * on other clients, and finally posing and aim checks. LateUpdate runs after that and pins the
 * rider's body to the dino saddle. The health/healthTarget pair, animationState and the shared
 * myPlayer reference connect most methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class NetworkedPlayer : Photon.PunBehaviour {
	
	/// <summary>
	/// Photon writes on the owning client and reads on every other client, so the reads must match
	/// the writes exactly in order and type: eleven values. Health travels scaled by 100 and is
	/// divided back on receipt, so 0.75 is sent as 75.
	/// </summary>
	protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			syncedPosition = transform.position;
			// Falls back to identity when the body or pivot is missing, so the stream always holds
			// a rotation in this slot.
			syncedBodyRotation = (body != null && body.bodyPivot != null) ? body.bodyPivot.rotation : Quaternion.identity;
			
			stream.SendNext(syncedPosition);
			stream.SendNext(syncedBodyRotation);
			stream.SendNext(health*100f);
			stream.SendNext(isDead);
			stream.SendNext(lightAmmo);
			stream.SendNext(mediumAmmo);
			stream.SendNext(heavyAmmo);
			stream.SendNext(crateId);
			stream.SendNext(teamId);
			stream.SendNext(nextSpawnPosition);
			// Sends 0 when there is no dino, so the reader always finds a float in the final slot.
			stream.SendNext((baseDinoObj != null) ? baseDinoObj.health : 0f);
		} else {
			syncedPosition = (Vector3)stream.ReceiveNext();
			syncedBodyRotation = (Quaternion)stream.ReceiveNext();
			health = ((float)stream.ReceiveNext())/100f;
			isDead = (bool)stream.ReceiveNext();
			lightAmmo = (int)stream.ReceiveNext();
			mediumAmmo = (int)stream.ReceiveNext();
			heavyAmmo = (int)stream.ReceiveNext();
			crateId = (int)stream.ReceiveNext();
			// The team is read into newTeamId rather than straight into teamId, so AssignTeam
			// still sees a change; negative ids are ignored.
			newTeamId = (int)stream.ReceiveNext();
			if (newTeamId != teamId && newTeamId >= 0) {
				AssignTeam(newTeamId);
			}
			nextSpawnPosition = (Vector3)stream.ReceiveNext();
			if (baseDinoObj != null) {
				baseDinoObj.health = (float)stream.ReceiveNext();
			} else {
				// The dino health is still read and discarded when there is no local dino, so
				// every value in the packet is consumed.
				stream.ReceiveNext();
			}
			
			// Each spawn change is handled once, because lastSpawnPosition is updated afterwards;
			// only changes from non-AI players are passed to the match manager for the AIs.
			if (nextSpawnPosition != lastSpawnPosition) {
				if (!(this is AIPlayer)) {
					MatchManager.Instance().InformAIsOfSpawnChange(this);
				}

				lastSpawnPosition = nextSpawnPosition;
			}

			// Only the first received packet moves the transform directly; later packets only
			// update syncedPosition for synced movement to use.
			if (!isInitialized) {
				transform.position = syncedPosition;
				isInitialized = true;
			}
		}
	}

	protected virtual void Awake() {
		// Starts at the base speed; SlowRunSpeed lowers it and UpdateRunSpeed eases it back.
		modifiedRunSpeed = runSpeed;
		
		defaultLocalScale = transform.localScale;
		
		// Keeps the player object alive across scene loads.
		DontDestroyOnLoad(this.gameObject);

		// Only the owned view makes the camera follow it; this needs an object named
		// MainCameraTarget with a FollowPlayer component in the scene.
		if (photonView.isMine) {
			GameObject.Find("MainCameraTarget").GetComponent<FollowPlayer>().SetPlayer(this);
		}
	}

	/// <summary>
	/// Picks the descriptor for the type and does nothing if there is none or it is already
	/// equipped. The descriptor goes out as JSON through an RPC to all clients, including this one,
	/// so the local equip takes the same path as the remote ones. An AI pauses firing first, and
	/// only a local non-AI player gets the UI highlight.
	/// </summary>
	public void SwitchToGun(Weapon.Type ofType) {
		Weapon.WeaponDescriptor descToSwitchTo = null;

		switch(ofType) {
		case Weapon.Type.MELEE:
			descToSwitchTo = meleeDescriptor;
			break;
		case Weapon.Type.LIGHT:
			descToSwitchTo = lightDescriptor;
			break;
		case Weapon.Type.MEDIUM:
			descToSwitchTo = mediumDescriptor;
			break;
		case Weapon.Type.HEAVY:
			descToSwitchTo = heavyDescriptor;
			break;
		}

		if (descToSwitchTo != null) {
			if (descToSwitchTo != currentWeaponDescriptor) {
				string weaponDescString = JsonUtility.ToJson(descToSwitchTo);
				
				if (!string.IsNullOrEmpty(weaponDescString)) {
					if (this is AIPlayer) {
						((AIPlayer)this).PauseFiring();
					}

					photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, weaponDescString, true);

					// A negative AiPhotonViewId is what this code treats as a human player; the
					// same test recurs below.
					if (photonView.isMine && AiPhotonViewId() < 0) {
						UIManager.Instance().HighlightWeapon(descToSwitchTo.type);
					}
				}
			}
		}
	}

	/// <summary>
	/// Duplicates are ignored. The comparer puts players with no photonView first, ordered by
	/// instance id, then humans before AIs, then ascending viewID; for example, human 1002, AI 2003
	/// and human 1001 sort to 1001, 1002, 2003. ShowTeamSpawns uses the list index as the UI slot.
	/// </summary>
	protected void RegisterTeammate(NetworkedPlayer teammate) {
		if (!teammates.Contains(teammate)) {
			teammates.Add(teammate);

			//Sort list by viewId in hopes teammates end up in same order on each machine
			teammates.Sort((NetworkedPlayer p1, NetworkedPlayer p2) => {
				if (p1.photonView == null && p2.photonView != null) {
					return -1;
				} else if (p1.photonView != null && p2.photonView == null) {
					return 1;
				} else if (p1.photonView == null && p2.photonView == null) {
					//compare instance ID
					return p1.GetInstanceID().CompareTo(p2.GetInstanceID());
				}

				if (!(p1 is AIPlayer) && p2 is AIPlayer) {
					return -1;
				} else if (p1 is AIPlayer && !(p2 is AIPlayer)) {
					return 1;
				}

				return p1.photonView.viewID.CompareTo(p2.photonView.viewID);
			});
			
			// The teammate UI is rebuilt on every addition.
			UIManager.Instance().PopulateTeammateUI(teammates);

			//Report team of more than 2 to analytics
			if (!reportedTeamOfThree && 
				this == myPlayer && 
				MatchManager.Instance().gameType == GameType.DUO && 
				teammates.Count >= 3) {
				
				// Reported at most once per player, only from the local player in a DUO match. The
				// list includes the local player itself, so a count of 3 means one extra teammate.
				var data = new Dictionary<string, object>();
				data.Add("isMasterClient", PhotonNetwork.isMasterClient);
				data.Add("masterClientsSwitched", masterClientsSwitched);
				data.Add("numPlayers", (PhotonNetwork.room != null) ? PhotonNetwork.room.PlayerCount : 0);
				
				AnalyticsManager.CustomEvent("ExtraTeammate", data);

				reportedTeamOfThree = true;
			}
		}
	}

	/// <summary>
	/// Called every frame. The flag is set only after every precondition passes, so the check
	/// repeats until both teams are known and then runs once. The local player also registers
	/// itself here, because its teamId matches its own.
	/// </summary>
	protected void TryRegisterAsMyTeammate() {
		if (triedRegisterAsMyTeammate || !HasTeam() || photonView == null || myPlayer == null || !myPlayer.HasTeam()) {
			return;
		}

		if (teamId == myPlayer.teamId) {
			myPlayer.RegisterTeammate(this);
		}

		triedRegisterAsMyTeammate = true;
	}

	public bool IsTeammate(NetworkedPlayer other) {
		// A player counts as its own teammate; a player with no team is never a teammate.
		if (other == null || !other.HasTeam() || !HasTeam() || teamId != other.teamId) {
			return false;
		}

		return true;
	}

	protected void TryShowTeamSpawn() {
		// Runs on remote teammates; shownSpawn records the last position shown, so the local
		// player's markers are refreshed once per spawn change.
		if (this != myPlayer && IsTeammate(myPlayer) && nextSpawnPosition != shownSpawn) {
			myPlayer.ShowTeamSpawns();
			shownSpawn = nextSpawnPosition;
		}
	}

	/// <summary>
	/// The marker slot for each teammate is its index in teammates; the local player's own slot is
	/// hidden.
	/// </summary>
	void ShowTeamSpawns() {
		if (this != myPlayer) {
			return;
		}

		for (int i = 0; i < teammates.Count; ++i) {
			if (teammates[i] == myPlayer) {
				UIManager.Instance().HideTeamSpawn(i);
			} else {
				UIManager.Instance().ShowTeamSpawn(i, teammates[i].nextSpawnPosition, teammates[i].name);
			}
		}
	}

	protected virtual void Update() {

		//Handle alpha of in-world aim visualization
		if (aimVisual != null) {
			// Lerp with rate times deltaTime moves a share of the remaining gap each frame. At 60
			// fps, 12 × (1/60) = 0.2, so fading out closes 20% per frame, while fading in at 5 is
			// slower. Dragging an attack while on a dino hides the visual.
			if (InputManager.HoldingAttackStrict() && IsAlive()) {
				if (IsOnDino() && InputManager.AttackDragging()) {
					aimVisualAlpha = Mathf.Lerp(aimVisualAlpha, 0f, 12f * Time.deltaTime);
				} else {
					aimVisualAlpha = Mathf.Lerp(aimVisualAlpha, 1f, 5f * Time.deltaTime);
				}
			} else {
				aimVisualAlpha = Mathf.Lerp(aimVisualAlpha, 0f, 12f * Time.deltaTime);
			}
			
			// Shader globals affect every material that reads them, so they are pushed only when
			// the smoothed value actually changes.
			if (aimVisualAlpha != lastAimVisualAlpha) {
				Shader.SetGlobalFloat("_GlobalAimVisualAlpha", aimVisualAlpha);
				lastAimVisualAlpha = aimVisualAlpha;
			}			
			
			// The auto-aim blend rises only when there is a target and attack is held without
			// dragging.
			if (aimAssistTarget != null && 
				!InputManager.AttackDragging() && InputManager.HoldingAttackStrict()) {
				aimVisualAutoAim = Mathf.Lerp(aimVisualAutoAim, 1f, 8f * Time.deltaTime);
			} else {
				aimVisualAutoAim = Mathf.Lerp(aimVisualAutoAim, 0f, 8f * Time.deltaTime);
			}
			
			if (aimVisualAutoAim != lastAimVisualAutoAim) {
				Shader.SetGlobalFloat("_GlobalAimVisualAutoAim", aimVisualAutoAim);
				lastAimVisualAutoAim = aimVisualAutoAim;
			}
		}

		// These run even for dead players, before the alive check below.
		TryRegisterAsMyTeammate();
		TryShowTeamSpawn();
		
		if (this == myPlayer) {
			UpdateVisRadius();
		}

		// Dead players skip footsteps, movement, posing and aim checks.
		if (!IsAlive()) { return; }

		UpdateFootstepSurface();

		if (photonView.isMine) {
			// The averaged damage falls linearly towards zero at dmgFalloff per second.
			avgDmg = Mathf.MoveTowards(avgDmg, 0.0f, dmgFalloff * Time.deltaTime);

			UpdateRunSpeed();
			ProcessPlayArea();
			InputMovement();
			ProcessHealth();
		} else {
			SyncedMovement();
		}

		PosePlayer();
		AimUpOrDown();
	}
	
	/// <summary>
	/// Hidden players use the off-screen period, which sets how long surface checks stay throttled.
	/// </summary>
	private float CurrentFootstepPeriod {
		get {
			if (isVisible) {
				return footstepPeriod;
			} else {
				return footstepPeriod_offScreen;
			}
		}
	}
	
	protected void UpdateFootstepSurface(bool isAi = false) {
		// Visible human players check every frame; AI callers and hidden players wait until
		// nextFootstepTime.
		if (isAi || !isVisible) { //throttle change detection for AI and hidden SyncedPlayers for performance
			if (Time.time < nextFootstepTime) {
				return;
			}
		}
		
		if (ArMatchManager.inArMode) {
			return;
		}
		
		if (body == null || isDead || FootstepController.Instance == null) { return; }

		// Position is bucketed into grid cells of footstepDivisor; with a divisor of 2, x = 3.1
		// gives cell 2 and x = 2.9 gives cell 1. The surface lookup runs only when the cell
		// changes.
		newX = Mathf.RoundToInt(transform.position.x / footstepDivisor);
		newZ = Mathf.RoundToInt(transform.position.z / footstepDivisor);
		
		if (newX != oldX || newZ != oldZ) {
			body.surfaceType = FootstepController.Instance.GetSurfaceType(transform.position);

			oldX = newX;
			oldZ = newZ;
		}
		
		// Set on every pass, though only the throttled path reads it.
		nextFootstepTime = Time.time + CurrentFootstepPeriod;
	}

	/// <summary>
	/// Runs after Update and the animation, so the aim visual matches the final body rotation and
	/// the rider follows the dino's saddle after the dino has moved.
	/// </summary>
	protected void LateUpdate() {
		if (!_emoting && aimVisual != null && body != null && body.bodyPivot != null) {
			aimVisual.transform.rotation = body.bodyPivot.rotation;
		}
		
		if (_emoting || _mounting || !IsOnDino() || body == null) {
			return;
		}

		// Pins the body to the saddle, raised by saddleOffset.
		body.transform.position = new Vector3(baseDinoObj.saddleTransform.position.x, 
			baseDinoObj.saddleTransform.position.y + baseDinoObj.saddleOffset, 
			baseDinoObj.saddleTransform.position.z);

		if (body != null && body.legsPivot != null && body.bodyPivot != null) {
			body.legsPivot.forward = body.bodyPivot.forward;
		}
  }

	/// <summary>
	/// Heals only when both health and its target are below full, a pack is left and no pickup
	/// animation is playing. It raises healthTarget rather than health, and ProcessHealth closes
	/// the gap. Returns true only when a pack is spent.
	/// </summary>
	public bool UseHealth() {
		if (health < 1f && healthTarget < 1f && healthPacks > 0) {
			if (!animator.GetBool("PickingUp")) {
				photonView.RPC("HealingAnim", PhotonTargets.All);

				// With healthTarget 0.5 and a heal amount of 0.3 the target becomes 0.8; from 0.9
				// it clamps at 1.
				healthTarget = Mathf.Clamp01(healthTarget + ServerSideSettings.CurrentSettings().healAmount);

				healthPacks -= 1;

				if (photonView.isMine && AiPhotonViewId() < 0) {
					UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
					UIManager.Instance().DidChangeHealthPickups(healthPacks);

					MissionsManager.Instance().ProgressMissions(MissionGoal.HEALS, 1);
				}

				return true;
			}
		}

		return false;
	}

	protected void ProcessHealth() {
		if (health != healthTarget) {
			// Moves health at 0.028 per second in either direction, so a 0.3 heal takes about 10.7
			// seconds.
			health = Mathf.MoveTowards(health, healthTarget, 0.028f * Time.deltaTime);
		}
	}

	[PunRPC]
	protected void PlayOutOfZoneEffect(int severity) {
		if (!PlayAreaWall.ArCullTest(transform.position)) {
			zoneDamage0.Stop();
			zoneDamage1.Stop();
			zoneDamage2.Stop();
		} else {
			switch (severity) {
			case 0:
				zoneDamage0.Play();
				zoneDamage1.Stop();
				zoneDamage2.Stop();
				break;
			case 1:
				zoneDamage0.Stop();
				zoneDamage1.Play();
				zoneDamage2.Stop();
				break;
			case 2:
				zoneDamage0.Stop();
				zoneDamage1.Stop();
				zoneDamage2.Play();
				break;
			case -1:
				zoneDamage0.Stop();
				zoneDamage1.Stop();
				zoneDamage2.Stop();
				break;
			}
		}
	}

	/// <summary>
	/// Called from the owner's Update. The looping zone sound is eased towards its target every
	/// frame, while damage checks run only once per period.
	/// </summary>
	protected void ProcessPlayArea() {
		if (ArMatchManager.inArMode) {
			return;
		}
		
		//Update Play Area Wall sound effect
		if (photonView.isMine && AiPhotonViewId() < 0) {
			// Playback follows the volume, starting above zero and stopping at exactly zero.
			if (zoneAudio.volume != zoneAudioTargetVolume) {
				zoneAudio.volume = Mathf.Lerp(zoneAudio.volume, zoneAudioTargetVolume, 10f * Time.deltaTime);
			}

			if (zoneAudio.volume > 0f && !zoneAudio.isPlaying) {
				zoneAudio.Play();
			} else if (zoneAudio.volume == 0f && zoneAudio.isPlaying) {
				zoneAudio.Stop();
			}
		}

		if (photonView.isMine && AiPhotonViewId() < 0) {
			// Local human players and other owned players, such as AIs, use different check
			// periods.
			zoneDamageCheckPeriod = zoneDamageCheckPeriod_me;
		} else {
			zoneDamageCheckPeriod = zoneDamageCheckPeriod_them;
		}

		if (Time.time >= nextPlayAreaProcess) {
			float damage;
			float volume;
			PlayAreaWall.DamageAndVolume(transform.position, out damage, out volume);
			
			// Multiplying by the period treats the returned damage as a per-second rate; at 0.1
			// per second and a 0.5 s period, each check deals 0.05.
			damage *= zoneDamageCheckPeriod;

			volume *= 0.7f;

			if (photonView.isMine && AiPhotonViewId() < 0 && zoneAudio != null) {
				zoneAudioTargetVolume = volume;
			}

			if (damage > 0f) {
				isOutOfZone = true;

				//If on a dino, do extra damage on the dino instead of health
				float dinoDamage = damage * 8f;
				if (IsOnDino() && DoDinoDamage(dinoDamage) == 0f) {
					damage = 0f;
				}

				// Both values drop, so ProcessHealth does not heal the loss back.
				health -= damage;
				healthTarget -= damage;

				if (health <= 0f) {
					health = 0f;
					healthTarget = 0f;
					photonView.RPC("Die", PhotonTargets.All, Vector3.down, 0f);

					//inform match manager
					if (MatchManager.Instance() != null) {
						// An AI's death is reported under the master client; a human's under its
						// view owner.
						MatchManager.Instance().photonView.RPC("ReportBoundsDeath", PhotonTargets.All, AiPhotonViewId() >= 0 ? PhotonNetwork.masterClient : photonView.owner, AiPhotonViewId());
					}
				}

				if (photonView.isMine && AiPhotonViewId() < 0) {
					//The more damage, the louder the sound on a scale from initialVolume to 1.0.
					//0 damage = initial volume; 0.4 damage per second = 1.0 volume
					zoneDamageVolumeTarget = Mathf.Lerp(0.2f, 1f, Mathf.InverseLerp(0f, 0.4f, damage));
				}
			} else {
				isOutOfZone = false;
				zoneDamageVolumeTarget = 0f;
			}

			// Schedules the next check one period later.
			nextPlayAreaProcess = Time.time + zoneDamageCheckPeriod;

			// The effect RPC is sent only when the player enters or leaves the zone, not on every
			// check. With a 0.5 s period and 0.08 damage, 0.08 / 0.1 = 0.8, which gives severity
			// 2.
			if (isOutOfZone != wasOutOfZone && photonView.isMine) {
				if (isOutOfZone) {
					float inv = Mathf.InverseLerp(0f, 0.2f * zoneDamageCheckPeriod, damage);
					// Severity comes from damage relative to 0.2 times the period: above
					// 0.66 gives 2, above 0.33 gives 1, else 0.
					int sev = inv > 0.66f ? 2 : inv > 0.33f ? 1 : 0;
					photonView.RPC("PlayOutOfZoneEffect", PhotonTargets.All, sev);
				} else {
					photonView.RPC("PlayOutOfZoneEffect", PhotonTargets.All, -1);
				}
			}

			// Remembers this check's state for the next transition test.
			wasOutOfZone = isOutOfZone;
		}

		// The damage sound eases towards its target for local human players and plays only while
		// its volume is above zero.
		if (zoneDamageSource != null && photonView.isMine && AiPhotonViewId() < 0) {
			if (zoneDamageSource.volume != zoneDamageVolumeTarget) {
				zoneDamageSource.volume = Mathf.Lerp(zoneDamageSource.volume, zoneDamageVolumeTarget, 10f * Time.deltaTime);
			}

			if (zoneDamageSource.volume == 0f && zoneDamageSource.isPlaying) {
				zoneDamageSource.Stop();
			} else if (zoneDamageSource.volume != 0f && !zoneDamageSource.isPlaying) {
				zoneDamageSource.Play();
			}
		}
	}
	
	/// <summary>
	/// Only visible, unlocked players check. A zero mask means it has not been built yet, so the
	/// Obstacles layer mask is computed once. Any non-melee weapon with an obstacle within 1.52
	/// units in front of the right arm raises the aim; PosePlayer and ComputeLegDirection read
	/// aimingUp.
	/// </summary>
	protected void AimUpOrDown() {
		if (!isVisible) { return; }
		if (MovementLocked()) { return; }

		if (rightArmTransform == null || body == null || body.bodyPivot == null) { return; }

		if (aimUpMask == 0) {
			aimUpMask = 1 << LayerMask.NameToLayer("Obstacles");
		}
		
		if (currentWeaponDescriptor.type != Weapon.Type.MELEE && 
			Physics.Raycast(rightArmTransform.position, body.bodyPivot.transform.forward, 1.52f, aimUpMask)) {

			aimingUp = true;
			body.AimUp();

		} else {

			aimingUp = false;
			body.AimDown();

		}
	}

	protected void Hide() {
		// Renderers are fetched fresh each call, so children added later are included; colliders
		// come from the colliders field.
		Renderer[] renderers = GetComponentsInChildren<Renderer>();

		foreach (Renderer rend in renderers) {
			rend.enabled = false;
		}

		foreach (Collider col in colliders) {
			col.enabled = false;
		}

		if (healthBar != null) {
			healthBar.Hide();
		}
		
		isHidden = true;
  }

	protected void Show() {
		// Mirrors Hide, re-enabling the same renderers, colliders and health bar.
		Renderer[] renderers = GetComponentsInChildren<Renderer>();

		foreach (Renderer rend in renderers) {
			rend.enabled = true;
		}

		foreach (Collider col in colliders) {
			col.enabled = true;
		}

		if (healthBar != null) {
			healthBar.Show();
		}

		isHidden = false;
  }

	/// <summary>
	/// True while the fire effect is playing or attacking, or while the local player holds attack.
	/// </summary>
	protected bool ShouldBeAiming() {
		if ((fireEffect != null && (fireEffect.IsPlaying() || fireEffect.DoingAttack())) || 
			(this == myPlayer && InputManager.HoldingAttack())) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Differs from ShouldBeAiming only in using the strict hold check.
	/// </summary>
	protected bool ShouldBeAimingStrict() {
		if ((fireEffect != null && (fireEffect.IsPlaying() || fireEffect.DoingAttack())) || 
			(this == myPlayer && InputManager.HoldingAttackStrict())) {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Works from horizontal displacement since the last call; steps under 0.01 count as standing.
	/// moveDirection closes 20% of the gap per call. Moving players get legs from
	/// ComputeLegDirection; standing players face their legs along the body, in IDLE_SHOOT or IDLE.
	/// </summary>
	protected virtual void PosePlayer() {
	    if (!_emoting) {
	        if (!isVisible) { return; }

			Vector3 moveVec = (transform.position - lastPos);
			moveVec.y = 0f;
			
			//Filter accumulated slow movement
			if (moveVec.magnitude < 0.01f) {
				moveVec = Vector3.zero;
			}
			
			moveDirection = Vector3.Lerp(moveDirection, moveVec, 0.2f);

			if (_mounting) {
				// While mounting, posing stops at idle but lastPos is still advanced.
				AnimTransition(AnimationState.IDLE);
				lastPos = transform.position;
				return;
			}

	        if (body != null && body.headPivot != null) { 			
				body.headPivot.localRotation = Quaternion.identity;
			}

			if (moveVec != Vector3.zero) { //running
				//Posing body towards movement direction

				if (body != null && body.bodyPivot != null) {
					targetLegDirection = ComputeLegDirection(moveDirection, body.bodyPivot.forward);
				}
			} else if (ShouldBeAiming() && !aimingUp) { //just standing there shooting

			  AnimTransition(AnimationState.IDLE_SHOOT);

			  if (body != null && body.bodyPivot != null) {
			    targetLegDirection = body.bodyPivot.forward;
			  }
			} else { //just standing there relaxed
        AnimTransition(AnimationState.IDLE);

			  if (body != null && body.bodyPivot != null) {
			    targetLegDirection = body.bodyPivot.forward;
			  }
			}

			if (body != null && body.legsPivot != null) {
				if (_mounting || IsOnDino()) {
					//lock legs rotation to body
					body.legsPivot.forward = body.bodyPivot.forward;
				} else {
			  	// Turns the leg facing vector towards the target at 40 units per second instead of
			  	// snapping.
			  	body.legsPivot.forward = Vector3.MoveTowards(body.legsPivot.forward, targetLegDirection, 40f * Time.deltaTime);
				}
			}

			//lock dino rotation to body rotation
			if (baseDinoObj != null && body != null && body.bodyPivot != null) {
				// Keeps a ridden dino facing where the body faces.
				baseDinoObj.transform.rotation = body.bodyPivot.rotation;
			}
	    }

			// Runs for emoting players too, so movement made while emoting is not counted as a
			// step later.
			lastPos = transform.position;
	}

	/// <summary>
	/// Computes the signed angle from the aim to the movement; the sign comes from the right vector
	/// Cross(up, aim). Aiming along +z and moving along +x gives +90, a right sidestep; rotating
	/// the move by -90° gives +z, so the legs keep facing the aim. Mathf.Sign returns 1 for 0, so
	/// an exact 180 falls in the backward case.
	/// </summary>
	protected Vector3 ComputeLegDirection(Vector3 moveVec, Vector3 aimVec) {
		if (_mounting || IsOnDino()) {
			AnimTransition(NetworkedPlayer.AnimationState.RUN);
			return body.bodyPivot.forward;
		}

		Vector3 fromForward = aimVec;
		Vector3 fromRight = Vector3.Cross(Vector3.up, fromForward);

		Vector3 toForward = moveVec;

		float angle = Vector3.Angle(toForward, fromForward);
		float side = Mathf.Sign(Vector3.Dot(toForward, fromRight));

		float degrees = side * angle;

		// Within ±45° the player walks forward if aiming, otherwise runs, and the legs face the
		// movement.
		if (degrees >= -45 && degrees < 45) { //(if moving in the aim direction, keep aim direction and animate forward)
			if (ShouldBeAiming() && !aimingUp) {
				AnimTransition(NetworkedPlayer.AnimationState.WALK_FORWARD);
			} else {
				AnimTransition(NetworkedPlayer.AnimationState.RUN);
			}
			return moveVec;
		} else if (ShouldBeAiming() && !aimingUp) {
			if (degrees >= 45 && degrees <= 135) { //sidestep right
				AnimTransition(NetworkedPlayer.AnimationState.WALK_RIGHT);
				return Quaternion.Euler(new Vector3(0, -90, 0)) * moveVec;
			} else if (degrees > 135 || degrees < -135) { //back off
				AnimTransition(NetworkedPlayer.AnimationState.WALK_BACKWARD);
				// Backing off points the legs opposite the movement, which is towards the aim.
				return -moveVec;
			} else if (degrees < -45 && degrees >= -135) { //sidestep left
				AnimTransition(NetworkedPlayer.AnimationState.WALK_LEFT);
				return Quaternion.Euler(new Vector3(0, 90, 0)) * moveVec;
			}
		}

		// A player who is not aiming and moves sideways or backwards just runs with legs along the
		// movement.
		AnimTransition(NetworkedPlayer.AnimationState.RUN);
		return moveVec;
	}

	[PunRPC]
	protected void ThrowGrenadeAnim() {
		AnimTransition(NetworkedPlayer.AnimationState.THROW);
	}
	
	[PunRPC]
	protected void HealingAnim() {
		AnimTransition(NetworkedPlayer.AnimationState.HEALING);
	}
	
	[PunRPC]
	protected void PickupGunAnim() {
		AnimTransition(NetworkedPlayer.AnimationState.PICKUPGUN);
	}

	[PunRPC]
	protected void PickupOtherAnim() {
		AnimTransition(NetworkedPlayer.AnimationState.PICKUPOTHER);
	}

	/// <summary>
	/// Forcing skips the same-state and tick-rate checks, so the current state is applied again.
	/// </summary>
	public void ResumeAnimations() {
		AnimTransition(animationState, true);
	}
	
	/// <summary>
	/// A dino's attack replaces the rider's trigger and is told whether a lunge is in progress.
	/// </summary>
	public void DoMeleeAnimation(string animationTrigger) {
		if (baseDinoObj != null) {
			baseDinoObj.DoAttackAnimation(_lunging);
			return;
		}

		if (string.IsNullOrEmpty(animationTrigger)) {
			return;
		}
		
		if (animator == null) {
			return;
		}
		
		animator.SetTrigger(animationTrigger);
	}

	/// <summary>
	/// Only the owner lunges, and only with positive distance and speed while not mounting. The
	/// reach comes from the dino, the weapon, or the given distance; the aim is the body's forward,
	/// flattened and normalized.
	/// </summary>
	public void DoLunge(float distance, float speed) {
		if (_mounting || distance <= 0f || speed <= 0f || photonView == null || !photonView.isMine) {
			return;
		}

		meleeRange = IsOnDino() ? baseDinoObj.attackReach : (currentWeaponDescriptor != null ? currentWeaponDescriptor._actualMeleeReach : distance);
		shootAim = (body != null && body.bodyPivot != null) ? body.bodyPivot.forward : transform.forward;
		shootAim.y = 0f;
		shootAim.Normalize();
		StartCoroutine(_doLunge(distance, speed));
	}

	/// <summary>
	/// Travels 0.2 × meleeRange along the aim over distance / speed seconds; a range of 5 gives 1
	/// unit, and a distance of 2 at speed 10 takes 0.2 s. Only horizontal position changes, and
	/// _lunging stays true throughout for DoMeleeAnimation.
	/// </summary>
	IEnumerator _doLunge(float distance, float speed) {
		Vector3 start = transform.position;
		Vector3 end = start + (0.2f * meleeRange * shootAim);
		
		float timeToLunge = distance / speed;
		
		float startTime = Time.time;

		_lunging = true;
		
		while(Time.time - startTime < timeToLunge) {
			float prog = (Time.time - startTime) / timeToLunge;

			Vector3 pos = Vector3.Lerp(start, end, prog);
			
			Vector3 towards = (pos - transform.position);
			towards.y = 0f;
			transform.position += towards;

			//if we land on a wall, stop lunging (the first pass, at the start, has not moved yet)
			if (prog > 0f && Mathf.Abs(towards.magnitude) <= 0.01f) {
				break;
			}
			
			yield return 0;
		}

		_lunging = false;
	}

	public void DoWeaponAnimation() {
		if (weapon != null) {
			weapon.Animate();
		}
	}

	/// <summary>
	/// Looked up once from the body's children and cached; it stays null while there is no body.
	/// </summary>
	protected Animator animator {
		get {
			if (_animator == null && body != null) {
				_animator = body.GetComponentInChildren<Animator>();
			}

			return _animator;
		}
	}

	/// <summary>
	/// Invisible players ignore transitions and keep their old animationState.
	/// </summary>
	protected void AnimTransition(AnimationState state, bool force = false) {
		if (!isVisible) { return; }
		
		if (IsOnDino()) {
			// While mounting, unforced transitions are dropped so the mount animation is not cut
			// off.
			if (_mounting && !force) {
				return;
			}

			if (baseDinoObj != null) {
				baseDinoObj.AnimTransition(state, force);
			}

			// The dino gets the requested state while the rider's state is remapped: healing
			// becomes HEAL_DINO, mount and dismount pass through, and anything else becomes
			// RIDE_DINO unless mounting.
			switch (state) {
      case NetworkedPlayer.AnimationState.MOUNT_DINO:
      case NetworkedPlayer.AnimationState.DISMOUNT_DINO:
        break;

      case NetworkedPlayer.AnimationState.HEALING:
        state = NetworkedPlayer.AnimationState.HEAL_DINO;
        break;

			default:
				if (!_mounting) {
					state = NetworkedPlayer.AnimationState.RIDE_DINO;
				}
				break;
			}
		}

		if (animationState == state && !force) { return; }
		// Unforced changes within tickRate of the last one are dropped rather than queued.
		if (Time.time - lastStateChange < tickRate && !force) { return; }
		
		if (animator != null) {
			//in shooting mode, translate walks into shooting walks when appropriate animations are present
			switch (state) {
			case NetworkedPlayer.AnimationState.IDLE_SHOOT:
			case NetworkedPlayer.AnimationState.WALK_LEFT:
			case NetworkedPlayer.AnimationState.WALK_RIGHT:
			case NetworkedPlayer.AnimationState.WALK_FORWARD:
			case NetworkedPlayer.AnimationState.WALK_BACKWARD:
				// Walk and idle-shoot states set Shooting only for SHOOT-type attacks; otherwise
				// IDLE_SHOOT falls back to IDLE.
				if (fireEffect.AttackAnimationType() == E_ATTACK_ANIMATION_TYPE.SHOOT) {
					animator.SetBool("Shooting", true);
				} else {
					animator.SetBool("Shooting", false);
					if (state == NetworkedPlayer.AnimationState.IDLE_SHOOT) {
						state = AnimationState.IDLE;
					}
				}
				break;
			default:
				animator.SetBool("Shooting", false);
				break;
			}
			
			switch (state) {
			case NetworkedPlayer.AnimationState.IDLE:
				animator.SetTrigger("idle");
				break;
			case NetworkedPlayer.AnimationState.IDLE_SHOOT:
				animator.SetBool("PickingUp", false);
				animator.SetTrigger("idleShoot");
				break;
			case NetworkedPlayer.AnimationState.WALK_FORWARD:
				animator.SetBool("PickingUp", false);
				animator.SetTrigger("walk");
				break;
			case NetworkedPlayer.AnimationState.WALK_BACKWARD:
				animator.SetBool("PickingUp", false);
				animator.SetTrigger("walk");
				break;
			case NetworkedPlayer.AnimationState.WALK_LEFT:
				animator.SetBool("PickingUp", false);
				animator.SetTrigger("walkLeft");
				break;
			case NetworkedPlayer.AnimationState.WALK_RIGHT:
				animator.SetBool("PickingUp", false);
				animator.SetTrigger("walkRight");
				break;
			case NetworkedPlayer.AnimationState.RUN:
				animator.SetBool("PickingUp", false);
				animator.SetTrigger("run");
				break;
			case NetworkedPlayer.AnimationState.THROW:
				animator.SetTrigger("Throw");
				break;
			case NetworkedPlayer.AnimationState.PICKUPGUN:
				animator.SetBool("PickingUp", true);
				animator.SetTrigger("PickupGun");
				break;
			case NetworkedPlayer.AnimationState.PICKUPOTHER:
				animator.SetBool("PickingUp", true);
				animator.SetTrigger("PickupOther");
				break;
			case NetworkedPlayer.AnimationState.LANDING:
				animator.SetBool("InAir", true);
				animator.SetTrigger("Landing");
				break;
			case NetworkedPlayer.AnimationState.HEALING:
				animator.SetBool("PickingUp", true);
				animator.SetTrigger("Heal");
				break;
			case NetworkedPlayer.AnimationState.HEAL_DINO:
				animator.SetBool("PickingUp", true);
				animator.SetTrigger("HealOnDino");
				break;
			case NetworkedPlayer.AnimationState.MOUNT_DINO:
				animator.SetBool("PickingUp", false);
				animator.SetTrigger("Mount");
				SoundManager.PlaySoundAt(GameSound.Gameplay_Mount, transform.position);
				break;
			case NetworkedPlayer.AnimationState.DISMOUNT_DINO:
				animator.SetBool("PickingUp", false);
				animator.SetTrigger("Dismount");
				SoundManager.PlaySoundAt(GameSound.Gameplay_Dismount, transform.position);
				break;
			case NetworkedPlayer.AnimationState.RIDE_DINO:
				if (this == myPlayer) {
					Util.LogFormat("Setting dino riding trigger while {0} mounting and {1} dinosaur", (_mounting ? "YES" : "NOT"), ((currentDino != null) ? "YES" : "NO"));
				}

				animator.SetBool("PickingUp", false);
				animator.SetTrigger("Riding");
				break;
			}
		}
		
		// The state and its time are recorded even when there is no animator.
		animationState = state;
		lastStateChange = Time.time;
	}

	protected void SlowRunSpeed() {
		// With run speed 6 and a penalty of 0.25 the result is 4.5; the clamp keeps it between 0
		// and the base speed.
		modifiedRunSpeed = runSpeed * Mathf.Clamp01(1f - ServerSideSettings.CurrentSettings().hitSpeedPenalty);
	}
	
	protected void ApplyWeaponEffect(Weapon.Effect effect, int shooterId, int shooterAiPhotonViewId) {
		// Only STUN has an effect here, moving the stun end forward; other effects are ignored.
		switch (effect) {
		case Weapon.Effect.STUN:
			stunEndTime = Time.time + stunTime;
			break;
		}
	}

	protected void UpdateRunSpeed() {
		// After a stun ends, the speed eases back, closing 5 × deltaTime of the gap each frame.
		if (modifiedRunSpeed != runSpeed && Time.time > stunEndTime) {
			modifiedRunSpeed = Mathf.Lerp(modifiedRunSpeed, runSpeed, 5f * Time.deltaTime);
		}
	}
}
