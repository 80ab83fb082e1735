/*
 * Runs the attacks of a player or a dinosaur. It decides when an attack may fire, spends ammo, and
 * either sweeps a melee area or spawns tracers and projectiles, with sound, flash and animation.
 * There are two paths. In continuous fire, StartEffect and StopEffect toggle isPlaying, and Update
 * fires each time nextAttack passes. In a one-off attack, the caller first calls
 * GetOneOffAttackParameters, which spends the ammo, and then passes the returned burst count to
 * DoOneOffAttack. Both paths end in the DoMelee and CastProjectiles coroutines, which share
 * nextAttack, doingAttack and reusable hit buffers. A dino set through SetDino takes precedence
 * over the gun from SetGunDescriptor everywhere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireEffect : MonoBehaviour
{
	/// <summary>
	/// A dino always counts as melee. A gun counts as melee only when its animationTrigger is
	/// non-empty. No gun, or an empty trigger, means SHOOT. CastProjectiles uses this to choose
	/// between DoMeleeAnimation and DoWeaponAnimation.
	/// </summary>
	public E_ATTACK_ANIMATION_TYPE AttackAnimationType()
	{
		if (dino != null) {
			return E_ATTACK_ANIMATION_TYPE.MELEE;
		} else {
			if (gunDescriptor == null || string.IsNullOrEmpty (gunDescriptor.animationTrigger)) {
				return E_ATTACK_ANIMATION_TYPE.SHOOT;
			} else {
				return E_ATTACK_ANIMATION_TYPE.MELEE;
			}
		}
	}
	
	/// <summary>
	/// The three pooled tracer prefabs, picked by BULLET_STANDARD, BULLET_SHORT and BULLET_LONG
	/// projectile types.
	/// </summary>
	[SerializeField]
	private BulletTracer tracer_standard;
	[SerializeField]
	private BulletTracer tracer_short;
	[SerializeField]
	private BulletTracer tracer_long;
	
	[SerializeField]
	private NetworkedPlayer shooter;
	/// <summary>
	/// Layers that melee rays test. A hit on a non-player collider in these layers ends that ray.
	/// </summary>
	[SerializeField]
	private LayerMask meleeMask;
	
	[HideInInspector]
	public Transform attackOrigin;
	[HideInInspector]
	public ParticleSystem muzzleFlash;

	/// <summary>
	/// Built in Start from the "Obstacles" layer. DoMelee uses it only for the line-of-sight check
	/// to each candidate player.
	/// </summary>
	private LayerMask obstacleMask;
	
	public bool isAuthority;

	/// <summary>
	/// True between StartEffect and StopEffect. Update fires only while it is set.
	/// </summary>
	private bool isPlaying;
	
	private Weapon.WeaponDescriptor gunDescriptor;
	private BaseDinosaur dino;

	private bool isSilenced;
	
	private	Collider[] _playerColliders;
	/// <summary>
	/// Lazily cached from the shooter's own colliders and handed to CreateProjectile. While shooter
	/// is null it stays null and is retried on every access.
	/// </summary>
	private Collider[] playerColliders {
		get {
			if (_playerColliders == null && shooter != null) {
				_playerColliders = shooter.GetComponents<Collider> ();
			}

			return _playerColliders;
		}
	}

	/// <summary>
	/// Set by StartEffect. Single-burst shots widen their random spread from zero to the full
	/// _actualAngle over the first 2 seconds after this time.
	/// </summary>
	private float shootStartTime;
	/// <summary>
	/// Earliest time the next attack may fire. StartEffect, StopEffect, Update, DoOneOffAttack,
	/// DoMelee and CastProjectiles all write it.
	/// </summary>
	private float nextAttack;
	/// <summary>
	/// Update and GetOneOffAttackParameters both refuse to fire until 0.25 s after the shooter
	/// stops aiming up.
	/// </summary>
	private float lastAimUpTime;

	private int shotNum;
	/// <summary>
	/// Time of the last shot or the last automatic gun-switch attempt. Dry fire waits 2 s past it
	/// before trying TrySwitchGun again.
	/// </summary>
	private float lastShootTime;

	/// <summary>
	/// Throttles visibility flashes and their time stamp to one per 0.5 s, shared by Update, the
	/// one-off path and LimitFlash.
	/// </summary>
	private float nextVisFlash;

	/// <summary>
	/// Gun damage after the server multiplier from SetGunDescriptor. Tracers receive this value,
	/// while CreateProjectile calls receive descriptor._actualDamage.
	/// </summary>
	private float damage;

	[SerializeField]
	private Material meleeDebugMat;

	/// <summary>
	/// One pair of buffers shared by every BulletTracer.Cast from this component, so casts reuse
	/// storage instead of allocating.
	/// </summary>
	RaycastHit[] raycastHitsArray = new RaycastHit[10];
	List<RaycastHit> raycastHitsSorted = new List<RaycastHit>();

	// Use this for initialization
	void Start ()
	{
		obstacleMask = 1 << LayerMask.NameToLayer("Obstacles");

		// Creates ten standard tracers 100 units below the origin, with zero damage, and runs Init
		// and Cast once on each. gunDescriptor is whatever SetGunDescriptor has set by now,
		// possibly null.
		for (int i = 0; i < 10; i++) {
			GameObject go = ObjectPoolManager.CreatePooled (tracer_standard.gameObject, Vector3.zero + Vector3.down * 100f, Quaternion.identity);
			BulletTracer t = go.GetComponent<BulletTracer> ();
			t.shooter = shooter;
			t.damage = 0f;
			t.silenced = false;
			t.gunDescriptor = gunDescriptor;

			t.Init ();

			t.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
		}
	}
	
	public void SetAttackOrigin (Transform origin) {
		attackOrigin = origin;
	}

	private bool doingOneOffAttack;

	private Weapon.WeaponDescriptor burstDescriptor;
	private bool _burstOnOneOffAttack;
	/// <summary>
	/// True from the start of _doOneOffAttack until its closing delay ends.
	/// </summary>
	public bool IsDoingOneOffAttack() {
		return doingOneOffAttack;
	}
	/// <summary>
	/// True only while not firing and still inside the cooldown after the last attack.
	/// </summary>
	public bool HoldAngle() {
		if (isPlaying) {
			return false;
		}

		if (Time.time < nextAttack) {
			return true;
		}
		return false;
	}

	public bool CanStart () {
		if (isPlaying) {
			return false;
		}

		return (Time.time >= nextAttack);
	}
	public bool IsPlaying () {
		return isPlaying;
	}

	private bool doingAttack;
	public bool DoingAttack() {
		return doingAttack;
	}

	/// <summary>
	/// The first continuous shot waits oneOffDelay (0.1 s) past this call, because Update needs
	/// Time.time to exceed nextAttack.
	/// </summary>
	public void StartEffect () {
		isPlaying = true;

		nextAttack = Time.time + oneOffDelay;

		shootStartTime = Time.time;

		shotNum = 1;
	}
	/// <summary>
	/// CanStart stays false for one AttackPeriod after stopping.
	/// </summary>
	public void StopEffect () {
		isPlaying = false;

		nextAttack = Time.time + AttackPeriod();
	}

	public bool CanShowFlash () {
		return (Time.time >= nextVisFlash);
	}
	public void LimitFlash () {
		nextVisFlash = Time.time + .5f;
	}

	/// <summary>
	/// Each frame while playing: aiming up records the time and skips firing. Otherwise it fires
	/// once both nextAttack and the 0.25 s aim-up grace have passed. A dino always melees without a
	/// descriptor. A gun fires only if SpendAmmo succeeds.
	/// </summary>
	void Update () {
		if (isPlaying) {
			if (shooter.aimingUp) {
				lastAimUpTime = Time.time;
				return;
			}

			if (Time.time > nextAttack && Time.time > lastAimUpTime + .25f) {
				if (dino != null) {
					StartCoroutine(DoMelee());
				}
				else {
					if (gunDescriptor == null) {
						return;
					}

					if (shooter.SpendAmmo(gunDescriptor.type)) {
						// Remote shooters leave a brief visibility flash at their position. The
						// throttle time advances for the local player too.
						if (Time.time >= nextVisFlash) {
							if (this.shooter != null && this.shooter != NetworkedPlayer.myPlayer) {
								VisibilityController.AddFlash (this.shooter, this.shooter.transform.position, oneOffDelay, 0.03f);
							}

							nextVisFlash = Time.time + .5f;
						}

						// MELEE weapons sweep. Every other type goes to CastProjectiles, which
						// itself proceeds only for LIGHT, MEDIUM and HEAVY.
						switch (gunDescriptor.type) {
						case Weapon.Type.MELEE:
							StartCoroutine (DoMelee (gunDescriptor));

							SoundManager.PlaySoundAt (gunDescriptor.shotSound, transform.position, gunDescriptor.shotVolume);

							break;
						default:
							StartCoroutine (CastProjectiles (gunDescriptor));

							SoundManager.PlaySoundAt (gunDescriptor.shotSound, transform.position, gunDescriptor.shotVolume);

							if (shooter == NetworkedPlayer.myPlayer && GameController.enabledHaptics) {
								iOSHapticFeedback.Instance.Trigger (iOSHapticFeedback.iOSFeedbackType.SelectionChange);
							}

							// The muzzle flash plays only for standard bullets that are
							// unsilenced, and only when ArCullTest passes at the attack origin.
							if (gunDescriptor.projectileType == E_EFFECTTYPE.BULLET_STANDARD &&
								!isSilenced &&
								muzzleFlash != null &&
								PlayAreaWall.ArCullTest (attackOrigin.position)
							) {
								muzzleFlash.Play ();
							}
						
							break;
						}
						++shotNum;
						lastShootTime = Time.time;
					}
					else {
						// out of ammo!

						shotNum = 0;

						// The dry-fire sound plays for everyone. For the local player the UI is
						// told, and an automatic gun switch is tried at most once per 2 s.
						// Example: last shot at 10 s, dry fires at 11 s and 12.5 s, so the switch
						// is tried at 12.5 s and the next try comes after 14.5 s.
						SoundManager.PlaySoundAt (GameSound.Gameplay_DryFire, transform.position, gunDescriptor.shotVolume);

						if (shooter == NetworkedPlayer.myPlayer) {
							UIManager.Instance ().DidDryFire (gunDescriptor.type);

							if (Time.time > lastShootTime + 2 ) {
								lastShootTime = Time.time;
								shooter.TrySwitchGun ();
							}
						}
					}
				}

				if (dino == null) {
					// Wraps the shot counter by the burst count. Example: with bursts 3,
					// StartEffect's 1 becomes 2, then 3 % 3 = 0.
					shotNum %= gunDescriptor.bursts;
				}

				// This runs for dry fires as well, so empty trigger pulls are paced by
				// AttackPeriod too.
				nextAttack = Time.time + AttackPeriod();
			}
		}
		else {
			shotNum = 0;
		}
	}

	/// <summary>
	/// The result is cached against the descriptor object itself, so the string compares run only
	/// when a different descriptor is assigned. It is true only for the three listed baseIds.
	/// </summary>
	private bool BurstOnOneOffAttack() {
		if ((object)gunDescriptor != (object)burstDescriptor) {
			// hack.. could store in o/s but this is less code :/
			_burstOnOneOffAttack = (String.Equals (gunDescriptor.baseId, "ak74") || String.Equals (gunDescriptor.baseId, "uzi") || String.Equals (gunDescriptor.baseId, "laserCannon"));
			burstDescriptor = gunDescriptor;
		}
		return _burstOnOneOffAttack;
	}

	// True if one-off attacking, false if not.
	public bool GetOneOffAttackParameters(out Vector3 origin, out Vector3 direction, out int numBursts) {
		origin = attackOrigin.position;
		direction = attackOrigin.forward;
		direction.y = 0;
		numBursts = 1;

		if (shooter == null || Time.time <= nextAttack || Time.time <= lastAimUpTime + .25f) {
			return false;
		}

		if (shooter.IsOnDino()) {
			return true;
		}

		if (gunDescriptor == null) {
			return false;
		}

		if (!shooter.SpendAmmo (gunDescriptor.type)) {
			return false;
		}

		// spend ammo if burst
		if (BurstOnOneOffAttack ()) {
			if (shooter.SpendAmmo (gunDescriptor.type)) {
				++numBursts;
			}
			if (shooter.SpendAmmo (gunDescriptor.type)) {
				++numBursts;
			}
		}
		return true;
	}
	/// <summary>
	/// Expects the numBursts from GetOneOffAttackParameters, since that call already spent the ammo
	/// for each burst.
	/// </summary>
	public void DoOneOffAttack(int numBursts) {
		nextAttack = Time.time + AttackPeriod () * numBursts;
		StartCoroutine (_doOneOffAttack (numBursts));
	}
	/// <summary>
	/// Used as the first-shot delay, the start delay of one-off bursts, the flash duration, the
	/// default period and the second argument of every Util.WaitForSeconds call here.
	/// </summary>
	private const float oneOffDelay = .1f;
	/// <summary>
	/// Each burst starts DoMelee or CastProjectiles with oneOffDelay as start delay.
	/// CastProjectiles gets deferDoingAttack true, so its flags stay owned here. Bursts are spaced
	/// by AttackPeriod, and the flags clear only after the weapon's animationDelay (or oneOffDelay
	/// without a gun).
	/// </summary>
	private IEnumerator _doOneOffAttack(int numBursts) {
		doingAttack = true;
		doingOneOffAttack = true;

		// HACK: IL DOES NOT WORK IN THIS INSTANCE
		nextAttack = (numBursts + 1) * AttackPeriod ();

		for (int i = 0; i < numBursts; ++i) {
			// Melee weapons and dinos take the sweep path. Only a gun's melee plays a shot sound
			// here.
			if ((gunDescriptor != null && gunDescriptor.type == Weapon.Type.MELEE) || dino != null) {
				if (dino == null && gunDescriptor != null) {
					SoundManager.PlaySoundAt (gunDescriptor.shotSound, transform.position, gunDescriptor.shotVolume);
				}
				StartCoroutine (DoMelee (gunDescriptor, oneOffDelay));
			} else if (gunDescriptor != null) {
				if (gunDescriptor.projectileType == E_EFFECTTYPE.BULLET_STANDARD &&
					!isSilenced &&
					muzzleFlash != null &&
					PlayAreaWall.ArCullTest (attackOrigin.position)
				) {
					muzzleFlash.Play ();
				}

				SoundManager.PlaySoundAt (gunDescriptor.shotSound, transform.position, gunDescriptor.shotVolume);

				if (shooter == NetworkedPlayer.myPlayer && GameController.enabledHaptics) {
					iOSHapticFeedback.Instance.Trigger (iOSHapticFeedback.iOSFeedbackType.SelectionChange);
				}

				StartCoroutine (CastProjectiles (gunDescriptor, oneOffDelay, true));
			}

			if (Time.time >= nextVisFlash) {
				if (this.shooter != null && this.shooter != NetworkedPlayer.myPlayer) {
					VisibilityController.AddFlash (this.shooter, this.shooter.transform.position, oneOffDelay, 0.03f);
				}

				nextVisFlash = Time.time + .5f;
			}

			// There is no wait after the last burst; the closing delay below follows directly.
			if (i < numBursts - 1) {
				yield return Util.WaitForSeconds (AttackPeriod(), oneOffDelay);
			}
		}

		yield return new WaitForSeconds (gunDescriptor == null ? oneOffDelay : gunDescriptor.animationDelay);

		doingAttack = false;
		doingOneOffAttack = false;
	}

	//shape of hit area
	private float meleeReach;
	private float meleeCloseBreadth;
	private float meleeFarBreadth;

	private Vector3 meleeCloseLeft;
	private Vector3 meleeCloseRight;
	private Vector3 meleeFarLeft;
	private Vector3 meleeFarRight;

	private Vector3 meleeBasePt;

	/// <summary>
	/// Fraction of the edge width between neighbouring rays.
	/// </summary>
	private float meleeRayParamStep;

	private Vector3 meleeClose;
	private Vector3 meleeFar;

	RaycastHit[] meleeResults = new RaycastHit[10];

	/// <summary>
	/// Players already struck in the current sweep, so each takes at most one hit per attack.
	/// </summary>
	private List<NetworkedPlayer> meleeHits = new List<NetworkedPlayer>();

	List<RaycastHit> sortedMeleeHits = new List<RaycastHit>();
	private NetworkedPlayer meleeHit;

	/// <summary>
	/// Points where rays stopped on non-player colliders during the current sweep.
	/// </summary>
	private List<Vector3> obstacleTerminationPts = new List<Vector3> ();

	private const float meleeBackStep = 0.5f;

	/// <summary>
	/// Sets doingAttack and nextAttack right away, because a coroutine runs synchronously until its
	/// first yield. After the start delay, a dino must pass CanAttack, then lunges and animates. A
	/// descriptor of type LIGHT, MEDIUM or HEAVY aborts, and other types animate and wait. Any
	/// early exit clears doingAttack. The shooter must still be alive before the area is swept.
	/// </summary>
	IEnumerator DoMelee(Weapon.WeaponDescriptor descriptor=null, float startDelay=0.0f) {
		doingAttack = true;
		nextAttack = Time.time + AttackPeriod() + startDelay;

		yield return Util.WaitForSeconds(startDelay, oneOffDelay);

		if (dino != null) {
			// special lunge for dino
			if (!dino.CanAttack()) {
				doingAttack = false;
				yield break;
			}

			if (shooter != null) {
				shooter.DoLunge (dino.lungeDistance, dino.lungeSpeed);
				shooter.DoMeleeAnimation (string.Empty);
			}

			yield return Util.WaitForSeconds(dino.attackAnimationDelay, oneOffDelay);
		}
		else if (descriptor != null) {
			switch (descriptor.type) {
			case Weapon.Type.LIGHT:
			case Weapon.Type.MEDIUM:
			case Weapon.Type.HEAVY:
				doingAttack = false;
				yield break;
			default:
				if (shooter != null) {
					shooter.DoMeleeAnimation (descriptor.animationTrigger);
				}

				yield return Util.WaitForSeconds (descriptor.animationDelay, oneOffDelay);
				break;
			}
		}
		else {
			doingAttack = false;
			yield break;
		}

		if (shooter == null || shooter.isDead) {
			doingAttack = false;
			yield break;
		}

		if (dino != null) {
			meleeReach = dino.attackReach * GameController.GlobalWeaponRangeMultiplier;
			meleeCloseBreadth = dino.attackCloseBreadth;
			meleeFarBreadth = dino.attackFarBreadth;
		}
		else if (descriptor != null) {
			// Gun reach gets an extra 0.5 on top of the multiplied value. Dino reach does not.
			meleeReach = descriptor._actualMeleeReach * GameController.GlobalWeaponRangeMultiplier + 0.5f;
			meleeCloseBreadth = descriptor._actualMeleeCloseBreadth;
			meleeFarBreadth = descriptor._actualMeleeFarBreadth;
		}
		else {
			doingAttack = false;
			yield break;
		}

		// The base point keeps the attacker's ground position but uses a fixed height of 0.75.
		meleeBasePt = transform.position;
		meleeBasePt.y = 0.75f;
		
		meleeCloseLeft = meleeBasePt - this.transform.right.normalized * meleeCloseBreadth / 2f;
		meleeCloseRight = meleeBasePt + this.transform.right.normalized * meleeCloseBreadth / 2f;

		meleeFarLeft = meleeBasePt + this.transform.forward.normalized * meleeReach - this.transform.right.normalized * meleeFarBreadth / 2f;
		meleeFarRight = meleeBasePt + this.transform.forward.normalized * meleeReach + this.transform.right.normalized * meleeFarBreadth / 2f;
		
		// About one ray per 0.4 units of far width, never fewer than three steps. Example: a far
		// breadth of 2.0 gives Round(5) = 5, so the step is 0.2 and rays run at t = 0, 0.2, 0.4
		// and so on toward 1.
		meleeRayParamStep = 1 / Mathf.Max(3.0f, Mathf.Round(meleeFarBreadth/0.4f));

		bool hitSomething;
		int numHits;

		obstacleTerminationPts.Clear ();

		meleeHits.Clear();

		for (float t = 0.0f; t <= 1.0f; t += meleeRayParamStep) {
			hitSomething = false;

			meleeClose = Vector3.Lerp (meleeCloseLeft, meleeCloseRight, t);
			meleeFar = Vector3.Lerp (meleeFarLeft, meleeFarRight, t);

			sortedMeleeHits.Clear();
				
			//raycast and give stab-hit effect if stabbed
			numHits = Physics.RaycastNonAlloc (new Ray(meleeClose, (meleeFar - meleeClose)), meleeResults, meleeReach, meleeMask);
			
			if (numHits > 0) {
				if(numHits > meleeResults.Length) {
					numHits = meleeResults.Length;
				}
				for(int i = 0; i < numHits; i++) {
					sortedMeleeHits.Add(meleeResults[i]);
				}

				//sort pts closest to farthest
				sortedMeleeHits.Sort(delegate(RaycastHit x, RaycastHit y) {
					return x.distance.CompareTo(y.distance);
				});
				
				for(int i = 0; i < sortedMeleeHits.Count; i++) {
					// Walks the hits nearest first. A new player other than the shooter, with no
					// obstacle on the flat line from the base point, is recorded and ends the ray.
					// Already-struck players, the shooter and blocked players are passed over. Any
					// non-player collider records its point and ends the ray.
					if(ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(sortedMeleeHits[i].collider, out meleeHit)) {
						if (!meleeHits.Contains(meleeHit) && meleeHit != shooter) {
							if(!Physics.Linecast(meleeBasePt, new Vector3(meleeHit.transform.position.x, meleeBasePt.y, meleeHit.transform.position.z), obstacleMask)) {
								meleeHits.Add(meleeHit);
								hitSomething = true;

								// Only the authority reports hits. Opponents get a MeleeHitCheck
								// RPC to all clients, carrying the hit point in the target's local
								// space and the attacker's view ids. Teammates get no RPC, and
								// only the local shooter sees a teammate marker.
								if(isAuthority) {
									if(!shooter.IsTeammate(meleeHit)) {
										meleeHit.photonView.RPC ("MeleeHitCheck", PhotonTargets.All, 
											dino != null ? dino.attackDamage : descriptor._actualDamage,
											meleeHit.transform.InverseTransformPoint (sortedMeleeHits [i].point),
											transform.forward,
											shooter.photonView.viewID,
											shooter.AiPhotonViewId(),
											(int)(dino != null ? dino.attackImpactEffect : gunDescriptor.meleeImpactEffect),
											dino != null ? Weapon.Effect.DINO : descriptor.effect); //NOTE: client must be aware of who is attacking them to do damage
									}
									else {
										if(shooter == NetworkedPlayer.myPlayer) {
											meleeHit.ShowTeammateMarker();
										}
									}
								}
									
								break;
							}
						}
					}
					else {
						// we hit an obstacle, but don't hit anything after. let's store the point and show an effect there...
						this.obstacleTerminationPts.Add(sortedMeleeHits[i].point);
						hitSomething = true;
						break;
					}
				}
			}
		}

		// Shows a single impact effect at the obstacle point nearest the attack origin, however
		// many rays were stopped.
		if (obstacleTerminationPts.Count > 0) {
			// show an impact effect.. use dino values if necessary
			Vector3 effectWorldPt = obstacleTerminationPts [0];
			float sqrDistToShoot = Vector3.SqrMagnitude (obstacleTerminationPts [0] - attackOrigin.position);
			for (int i = 1; i < obstacleTerminationPts.Count; ++i) {
				float newSqrDist = Vector3.SqrMagnitude (obstacleTerminationPts [i] - attackOrigin.position);
				if (newSqrDist < sqrDistToShoot) {
					effectWorldPt = obstacleTerminationPts [i];
					sqrDistToShoot = newSqrDist;
				}
			}
			
			Singleton<EffectsManager>.Instance.CreateEffect (dino!=null?dino.attackImpactEffect:gunDescriptor.meleeImpactEffect, effectWorldPt, Quaternion.identity);
		}

		if (isAuthority && meleeHits.Count > 0) {
			// Flushes the queued hit RPCs at once instead of leaving them for Photon's next send
			// cycle.
			PhotonNetwork.SendOutgoingCommands();
		}

		doingAttack = false;

		yield break;
	}
	
	private float castStartTime;
	private float totalCastTime;

	/// <summary>
	/// Only LIGHT, MEDIUM and HEAVY proceed. With deferDoingAttack the caller owns doingAttack. The
	/// cast origin and rotation are read once after the animation delay, so every shot of this call
	/// shares them, even across burst waits.
	/// </summary>
	IEnumerator CastProjectiles(Weapon.WeaponDescriptor descriptor, float startDelay=0.0f, bool deferDoingAttack=false) {
		if(!deferDoingAttack) {
			doingAttack = true;
		}

		nextAttack = Time.time + AttackPeriod() + startDelay;

		yield return Util.WaitForSeconds(startDelay, oneOffDelay);


		switch (descriptor.type) {
		case Weapon.Type.LIGHT:
		case Weapon.Type.MEDIUM:
		case Weapon.Type.HEAVY:
			break;
		default:
			doingAttack = false;
			yield break;
		}

		castStartTime = Time.time;

		if (this.shooter != null) {
			if(AttackAnimationType() != E_ATTACK_ANIMATION_TYPE.SHOOT) {
				this.shooter.DoMeleeAnimation(descriptor.animationTrigger);
			}
			else {
				this.shooter.DoWeaponAnimation();
			}
		}

		yield return Util.WaitForSeconds (descriptor.animationDelay, oneOffDelay);
				
		if (shooter == null || shooter.isDead) {
			doingAttack = false;
			yield break;
		}
		
		shooter.HideConsumableWeapon();

		Vector3 castOrigin = attackOrigin.position;
		Quaternion castOrientation = this.transform.rotation;

		// Aimed mode. A single burst gets a random yaw within ±_actualAngle scaled by time since
		// StartEffect over 2 s: angle 10, 1 s in, gives ±5°. Several bursts fan evenly from −angle
		// to +angle, 0.1 s apart: bursts 3 and angle 10 give −10°, 0°, +10°. PROJECTILE_LASERSHORT
		// with several bursts always fires straight ahead.
		if (descriptor.spreadShots <= 1) {
			for (int n = 0; n < descriptor.bursts; n++) {
				switch (descriptor.projectileType) {
				case E_EFFECTTYPE.BULLET_LONG:
					GameObject go = ObjectPoolManager.CreatePooled(tracer_long.gameObject, castOrigin, (descriptor.bursts <= 1)? castOrientation * Quaternion.Euler(0, UnityEngine.Random.Range(-1f, 1f) * (descriptor._actualAngle * Mathf.Clamp01(Mathf.InverseLerp(0, 2, Time.time - this.shootStartTime))), 0f) : castOrientation * Quaternion.Euler(0,((float)n / (float)(descriptor.bursts - 1) - 0.5f) * descriptor._actualAngle * 2f, 0));
					BulletTracer bt = go.GetComponent<BulletTracer>();
					if (bt != null) {
						bt.shooter = this.shooter;
						bt.damage = this.damage;
						bt.silenced = descriptor.silenced;
						bt.gunDescriptor = descriptor;

						bt.Init ();

						bt.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
					}
					break;
				case E_EFFECTTYPE.BULLET_SHORT:
					go = ObjectPoolManager.CreatePooled(tracer_short.gameObject, castOrigin, (descriptor.bursts <= 1)? castOrientation * Quaternion.Euler(0, UnityEngine.Random.Range(-1f, 1f) * (descriptor._actualAngle * Mathf.Clamp01(Mathf.InverseLerp(0, 2, Time.time - this.shootStartTime))), 0f) : castOrientation * Quaternion.Euler(0,((float)n / (float)(descriptor.bursts - 1) - 0.5f) * descriptor._actualAngle * 2f, 0));
					bt = go.GetComponent<BulletTracer>();
					if (bt != null) {
						bt.shooter = this.shooter;
						bt.damage = this.damage;
						bt.silenced = descriptor.silenced;
						bt.gunDescriptor = descriptor;

						bt.Init ();

						bt.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
					}
					break;
				case E_EFFECTTYPE.BULLET_STANDARD:
					go = ObjectPoolManager.CreatePooled(tracer_standard.gameObject, castOrigin, (descriptor.bursts <= 1)? castOrientation * Quaternion.Euler(0, UnityEngine.Random.Range(-1f, 1f) * (descriptor._actualAngle * Mathf.Clamp01(Mathf.InverseLerp(0, 2, Time.time - this.shootStartTime))), 0f) : castOrientation * Quaternion.Euler(0,((float)n / (float)(descriptor.bursts - 1) - 0.5f) * descriptor._actualAngle * 2f, 0));
					bt = go.GetComponent<BulletTracer>();
					if (bt != null) {
						bt.shooter = this.shooter;
						bt.damage = this.damage;
						bt.silenced = descriptor.silenced;
						bt.gunDescriptor = descriptor;

						bt.Init ();

						bt.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
					}
					break;

				case E_EFFECTTYPE.PROJECTILE_LASERSHORT:
					Singleton<EffectsManager>.Instance.CreateProjectile(descriptor.projectileType, castOrigin, (descriptor.bursts <= 1)? castOrientation * Quaternion.Euler(0, UnityEngine.Random.Range(-1f, 1f) * (descriptor._actualAngle * Mathf.Clamp01(Mathf.InverseLerp(0, 2, Time.time - this.shootStartTime))), 0f) : castOrientation * Quaternion.Euler(0, 0, 0), isAuthority, this.shooter, descriptor._actualDamage, playerColliders);
					break;
				default:
					Singleton<EffectsManager>.Instance.CreateProjectile(descriptor.projectileType, castOrigin, (descriptor.bursts <= 1)? castOrientation * Quaternion.Euler(0, UnityEngine.Random.Range(-1f, 1f) * (descriptor._actualAngle * Mathf.Clamp01(Mathf.InverseLerp(0, 2, Time.time - this.shootStartTime))), 0f) : castOrientation * Quaternion.Euler(0,((float)n / (float)(descriptor.bursts - 1) - 0.5f) * descriptor._actualAngle * 2f, 0), isAuthority, this.shooter, descriptor._actualDamage, playerColliders);
					break;
				}
				
				//if one burst, don't wait, if more than 1 burst, wait between shots
				if(descriptor.bursts > 1) {
					yield return Util.WaitForSeconds(oneOffDelay, oneOffDelay);
				}
			}
		}
		else {
			// Spread mode fires every shot in the same frame across the fan. Example: 5 shots at
			// angle 15 give −15°, −7.5°, 0°, 7.5° and 15°.
			for (int n = 0; n < descriptor.spreadShots; n++) {
				switch (descriptor.projectileType) {
				case E_EFFECTTYPE.BULLET_LONG:
					GameObject go = ObjectPoolManager.CreatePooled(tracer_long.gameObject, castOrigin, castOrientation * Quaternion.Euler(0, ((float)n / (float)(descriptor.spreadShots - 1) - 0.5f) * descriptor._actualAngle * 2f, 0));
					BulletTracer bt = go.GetComponent<BulletTracer>();
					if (bt != null) {
						bt.shooter = this.shooter;
						bt.damage = this.damage;
						bt.silenced = descriptor.silenced;
						bt.gunDescriptor = descriptor;

						bt.Init ();

						bt.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
					}
					break;
				case E_EFFECTTYPE.BULLET_SHORT:
					go = ObjectPoolManager.CreatePooled(tracer_short.gameObject, castOrigin, castOrientation * Quaternion.Euler(0, ((float)n / (float)(descriptor.spreadShots - 1) - 0.5f) * descriptor._actualAngle * 2f, 0));
					bt = go.GetComponent<BulletTracer>();
					if (bt != null) {
						bt.shooter = this.shooter;
						bt.damage = this.damage;
						bt.silenced = descriptor.silenced;
						bt.gunDescriptor = descriptor;

						bt.Init ();

						bt.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
					}
					break;
				case E_EFFECTTYPE.BULLET_STANDARD:
					go = ObjectPoolManager.CreatePooled(tracer_standard.gameObject, castOrigin, castOrientation * Quaternion.Euler(0, ((float)n / (float)(descriptor.spreadShots - 1) - 0.5f) * descriptor._actualAngle * 2f, 0));
					bt = go.GetComponent<BulletTracer>();
					if (bt != null) {
						bt.shooter = this.shooter;
						bt.damage = this.damage;
						bt.silenced = descriptor.silenced;
						bt.gunDescriptor = descriptor;

						bt.Init ();

						bt.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
					}
					break;
				default:
					Singleton<EffectsManager>.Instance.CreateProjectile(descriptor.projectileType, castOrigin, castOrientation * Quaternion.Euler(0, ((float)n / (float)(descriptor.spreadShots - 1) - 0.5f) * descriptor._actualAngle * 2f, 0), isAuthority, this.shooter, descriptor._actualDamage, playerColliders);
					break;
				}
			}
		}

		if(!deferDoingAttack) {
			doingAttack = false;
		}

		// Waits out the rest of the weapon period before showing the consumable weapon again, if
		// the shooter is alive and still has ammo. Example: period 1.0 with a cast that took 0.3 s
		// waits 0.7 s.
		totalCastTime = Time.time - castStartTime;
		yield return Util.WaitForSeconds (Mathf.Max (0, gunDescriptor._actualPeriod - totalCastTime), oneOffDelay);

		if (this.shooter != null && this.shooter.IsAlive () && this.shooter.CheckAmmo (descriptor.type)) {
			this.shooter.ShowConsumableWeapon();
		}
	}

	/// <summary>
	/// Assigns the gun, the silenced flag and the scaled damage. A null descriptor clears silencing
	/// but leaves the previous damage value in place.
	/// </summary>
	public void SetGunDescriptor(Weapon.WeaponDescriptor descriptor) {
		gunDescriptor = descriptor;
		
		isSilenced = false;
		
		if (gunDescriptor != null && gunDescriptor.silenced) {
			isSilenced = true;
		}

		if (gunDescriptor != null) {
			float damageMenuMultiplier = 1.0f;
			// Each type maps to the server setting named below, and any other type keeps a
			// multiplier of 1.0.
			switch (gunDescriptor.type) {
			case Weapon.Type.MELEE:
				damageMenuMultiplier = ServerSideSettings.CurrentSettings().pistolDamageMultiplier;
				break;
			case Weapon.Type.LIGHT:
				damageMenuMultiplier = ServerSideSettings.CurrentSettings().smgDamageMultiplier;
				break;
			case Weapon.Type.MEDIUM:
				damageMenuMultiplier = ServerSideSettings.CurrentSettings().shotgunDamageMultiplier;
				break;
			case Weapon.Type.HEAVY:
				damageMenuMultiplier = ServerSideSettings.CurrentSettings().rifleDamageMultiplier;
				break;
			default:
				break;
			}

			damage = gunDescriptor._actualDamage * damageMenuMultiplier;
		}

		// set at the start so that can't shoot at time 0
		lastShootTime = Time.time;
	}
	
	/// <summary>
	/// A non-null dino overrides the gun for the attack path, animation type, period and damage.
	/// Passing null returns control to the gun.
	/// </summary>
	public void SetDino(BaseDinosaur dino) {
		this.dino = dino;
	}



	/// <summary>
	/// Dino damage first, then the gun's unscaled _actualDamage, else 0.
	/// </summary>
	float AttackDamage() {
		if (dino != null) {
			return dino.attackDamage;
		} else {
			if (gunDescriptor != null) {
				return gunDescriptor._actualDamage;
			}
		}

		return 0;
	}
	/// <summary>
	/// Dino period first, then the gun's _actualPeriod, else oneOffDelay.
	/// </summary>
	float AttackPeriod() {
		if (dino != null) {
			return dino.attackPeriod;
		} else {
			if (gunDescriptor != null) {
				return gunDescriptor._actualPeriod;
			}
			else {
				// default to same oneOffDelay value the animations use (creates a reasonable spray speed)
				return oneOffDelay;
			}
		}
	}

	public enum LastingEffectType
	{
		NONE,
		FIRE,
		TAR,
		HEALTH_DRAIN_GIVE,
		HEALTH_DRAIN_TAKE,
		LASER,
		COUNT,
	}
	
	public enum SpecialType
	{
		STANDARD,
		AREA_PROJECTILES,
		AREA_WAVE,
		SHIELD_CAPTAIN,
		SHIELD_LIMELIGHT,
		DRAIN_FABFEM
	}
}
