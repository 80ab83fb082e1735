/*
 * A pooled physics projectile. Init sets the shooter, damage and colliders to skip, sets its
 * velocity along its forward axis and schedules a recycle time from range divided by speed.
 * FixedUpdate bends the path with a changing yaw rate and spins a child transform. Once the
 * recycle time passes, it spawns a muted impact effect, applies any area damage and starts
 * teardown. On a collision it either damages a player through an RPC that only the authoritative
 * instance sends, or hits the world and then stops or bounces. DelayThenDestroyPooled hides the
 * visuals and waits for the particles, then DestroyPooled resets state and returns the object to
 * the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour {
	[SerializeField] private float speed = 1;
	[SerializeField] private Vector3 startAngle = Vector3.zero;
	[SerializeField] private float range = 8;
	[SerializeField] private Vector3 startAngularVelocity = Vector3.zero;
	[SerializeField] private float startCurveSpeed;
	[SerializeField] private float curveSpeedRateOfChange;
	[SerializeField] private Transform spinTransform;
	[SerializeField] private Vector3 spinRate;
	[SerializeField] private bool doesBounce;
	[SerializeField] private bool doesPassThroughPlayers;
	[SerializeField] private float areaOfEffectRadius;
	[SerializeField] private E_EFFECTTYPE worldImpactEffect;
	[SerializeField] private E_EFFECTTYPE playerImpactEffect;
	[SerializeField] private E_EFFECTTYPE areaOfEffectWorldEffect;
	[SerializeField] private E_EFFECTTYPE areaOfEffectPlayerEffect;
	[SerializeField] private Weapon.Effect effect;
	[SerializeField] private GameSound bounceSound;

	/// <summary>
	/// Colliders this projectile has been told to ignore. DestroyPooled reads this list to turn
	/// those collision pairs back on before the object is reused; entries are checked so none is
	/// added twice.
	/// </summary>
	private List<Collider> ignoreColliders = new List<Collider>();
	/// <summary>
	/// Players already damaged by this shot, so neither a direct hit nor area damage lands twice on
	/// the same player; Init clears it.
	/// </summary>
	private List<NetworkedPlayer> hitPlayers = new List<NetworkedPlayer>();
	private NetworkedPlayer shooter;
	private bool isAuthority;
	private float damage;
	private float curveSpeed;
	private float recycleTime;
	private LayerMask playerMask, obstacleMask;

	private Rigidbody _rigidbody;
	/// <summary>
	/// Lazily cached component getters; `new` hides the inherited Component member of the same
	/// name.
	/// </summary>
	private new Rigidbody rigidbody {
		get {
			if (_rigidbody == null) {
				_rigidbody = GetComponent<Rigidbody>();
			}
			return _rigidbody;
		}
	}

	private Collider _collider;
	private new Collider collider {
		get {
			if (_collider == null) {
				_collider = GetComponent<Collider>();
			}
			return _collider;
		}
	}

	private ParticleSystem[] _particleSystems;
	private ParticleSystem[] particleSystems {
		get {
			if (_particleSystems == null) {
				_particleSystems = GetComponentsInChildren<ParticleSystem>();
			}
			return _particleSystems;
		}
	}

	private TrailRenderer[] _trailRenderers;
	private TrailRenderer[] trailRenderers {
		get {
			if (_trailRenderers == null) {
				_trailRenderers = GetComponentsInChildren<TrailRenderer>();
			}
			return _trailRenderers;
		}
	}

	private MeshRenderer[] _meshRenderers;
	private MeshRenderer[] meshRenderers {
		get {
			if (_meshRenderers == null) {
				_meshRenderers = GetComponentsInChildren<MeshRenderer>();
			}
			return _meshRenderers;
		}
	}

	private bool active = false;
	private Quaternion rot;
	/// <summary>
	/// Starts at one second, and Awake raises it to the longest particle duration, so systems
	/// lasting 0.5 and 2.5 seconds give 2.5.
	/// </summary>
	private float destroyDelay = 1;
	private Vector3 lastPosition;
	private Quaternion lastRotation;
	private Vector3 lastVelocity;
	private Vector3 lastAngularVelocity;
	/// <summary>
	/// Two-step history of pose and velocity, recorded every FixedUpdate; a pass-through player hit
	/// rewinds the body to the older entry.
	/// </summary>
	private Vector3 lastLastPosition;
	private Quaternion lastLastRotation;
	private Vector3 lastLastVelocity;
	private Vector3 lastLastAngularVelocity;
	private bool collidedWithPlayer = false;
	private NetworkedPlayer hitPlayer, hitPlayer_aoe;
	/// <summary>
	/// Fixed buffer for the non-allocating overlap query, so only the first ten colliders found can
	/// take area damage.
	/// </summary>
	private Collider[] areaOfEffectResults = new Collider[10];
	private float lastBounceSound;
	private bool destroying;
	
	void Awake() {
		playerMask = 1 << LayerMask.NameToLayer("Players");
		obstacleMask = 1 << LayerMask.NameToLayer("Obstacles");

		foreach (ParticleSystem partSys in particleSystems) {
			destroyDelay = Mathf.Max(destroyDelay, partSys.main.duration);
		}
	}

	public void Init(bool isAuthority, NetworkedPlayer shooter, float damage, Collider[] ignoreColliders) {
		this.isAuthority = isAuthority;
		this.shooter = shooter;
		this.damage = damage;

		float range = this.range * GameController.GlobalWeaponRangeMultiplier;
		float speed = this.speed * GameController.GlobalWeaponSpeedMultiplier;
		// Lifetime is distance over speed: range 8 at speed 1 gives 8 seconds, and a global speed
		// multiplier of 2 cuts that to 4.
		recycleTime = Time.time + range / speed;

		// The start angle is applied before velocity is taken from transform.forward, so the tilt
		// changes the direction of travel.
		transform.Rotate(startAngle);
		if (spinTransform != null) {
			// A pooled instance may still carry the spin from its last flight.
			spinTransform.localRotation = Quaternion.identity;
		}
		rigidbody.velocity = transform.forward * speed;
		// startAngularVelocity is given in local space and converted to world space here.
		rigidbody.angularVelocity = transform.TransformDirection(startAngularVelocity);
		this.curveSpeed = startCurveSpeed;
		
		this.ignoreColliders.Clear();
		for (int i = 0; i < ignoreColliders.Length; i++) {
			if (!this.ignoreColliders.Contains(ignoreColliders[i])) {
				Physics.IgnoreCollision(collider, ignoreColliders[i], true);
				this.ignoreColliders.Add(ignoreColliders[i]);
			}
		}

		foreach (MeshRenderer meshRenderer in meshRenderers) {
			meshRenderer.enabled = true;
		}

		foreach (ParticleSystem partSys in particleSystems) {
			partSys.Play();
		}

		foreach (TrailRenderer trailRenderer in trailRenderers) {
			trailRenderer.enabled = true;
		}

		active = true;
		hitPlayers.Clear();
	}

	void FixedUpdate() {
		// History shifts first, so a rewind restores the state from before the step in which the
		// player was hit.
		lastLastPosition = lastPosition;
		lastPosition = transform.position;
		lastLastRotation = lastRotation;
		lastRotation = transform.rotation;

		lastLastVelocity = lastVelocity;
		lastVelocity = rigidbody.velocity;
		lastLastAngularVelocity = lastAngularVelocity;
		lastAngularVelocity = rigidbody.angularVelocity;

		// After a pass-through hit, the pose and velocity from two steps back undo the physics
		// bounce off the player, so the shot keeps its course.
		if (collidedWithPlayer) {
			transform.position = lastLastPosition;
			transform.rotation = lastLastRotation;

			rigidbody.velocity = lastLastVelocity;
			rigidbody.angularVelocity = lastLastAngularVelocity;

			collidedWithPlayer = false;
		}
		if (spinTransform != null && !destroying) {
			spinTransform.localRotation = Quaternion.Euler(spinRate * Time.fixedDeltaTime) * spinTransform.localRotation;
		}
		if (Mathf.Abs(curveSpeed) > 0 && !destroying) {
			// Yaw about the world up axis by curveSpeed degrees per second. Turning both facing
			// and velocity keeps the speed unchanged; 90 at a 0.02 step turns 1.8 degrees.
			rot = Quaternion.Euler(0, curveSpeed * Time.fixedDeltaTime, 0);
			rigidbody.MoveRotation(rot * transform.rotation);
			rigidbody.velocity = rot * rigidbody.velocity;
		}
		// The curve rate keeps changing even during teardown: a start of 0 and a rate of 45 give
		// 45 after one second.
		if (Mathf.Abs(curveSpeedRateOfChange) > 0) {
			curveSpeed += curveSpeedRateOfChange * Time.fixedDeltaTime;
		}
		// Starting the coroutine sets destroying before its first yield, so this expiry branch
		// runs once.
		if (Time.time >= recycleTime && !destroying) {
			GameObject projImpactEffect = EffectsManager.Instance.CreateEffect(worldImpactEffect, transform.position, Quaternion.identity, null);
			if (projImpactEffect != null) {
				ImpactEffect impactEffect = projImpactEffect.GetComponent<ImpactEffect>();
				if (impactEffect != null) {
					impactEffect.muted = true;
				}
			}
			DoAreaOfEffect();
			StartCoroutine(DelayThenDestroyPooled());
		}
	}

	void OnCollisionEnter(Collision other) {
		if (ColliderDictionaryManager.Instance.TryGet(other.collider, out hitPlayer)) {
			// Hits on the shooter's own colliders do nothing and don't end the shot.
			if (hitPlayer != shooter) {
				if (areaOfEffectRadius > 0) {
					DoAreaOfEffect();
				}
				// Only the authority sends the damage RPC, and only once per player.
				if (isAuthority && !hitPlayers.Contains(hitPlayer)) {
					if (!hitPlayer.IsTeammate(shooter)) {
						// The contact point is converted into the hit player's local space.
						hitPlayer.photonView.RPC("MeleeHitCheck", PhotonTargets.All,
							damage, 
							hitPlayer.transform.InverseTransformPoint(other.contacts[0].point), 
							rigidbody.velocity.normalized, 
							shooter.photonView.viewID, 
							shooter.AiPhotonViewId(), 
							(int) playerImpactEffect, 
							effect
						);
					} else if (shooter == NetworkedPlayer.myPlayer) {
						// A teammate hit by the local player's shot shows a marker instead of
						// taking damage.
						hitPlayer.ShowTeammateMarker();
					}
				}
				if (!hitPlayers.Contains(hitPlayer)) {
					hitPlayers.Add(hitPlayer);
					// A pass-through shot ignores every collider of that player and flags the
					// rewind for the next FixedUpdate.
					if (doesPassThroughPlayers) {
						IgnorePlayer(hitPlayer);
						collidedWithPlayer = true;
					}
				}
				// A shot that doesn't pass through is torn down even after a teammate hit or a
				// repeat hit.
				if (!doesPassThroughPlayers) {
					StartCoroutine(DelayThenDestroyPooled());
				}
			}
		} else {
			if (!doesBounce) {
				EffectsManager.Instance.CreateEffect(worldImpactEffect, transform.position, Quaternion.identity, null);
				DoAreaOfEffect();

				StartCoroutine(DelayThenDestroyPooled());
			} else {
				PlayBounceSound();
				EffectsManager.Instance.CreateEffect(worldImpactEffect, transform.position, Quaternion.identity, null);
				// A bounce cuts the remaining lifetime to at most half a second: with 3 seconds
				// left it becomes 0.5, and with 0.2 left it stays 0.2.
				if (Time.time + .5f < recycleTime) {
					recycleTime = Time.time + .5f;
				}
			}
		}
	}

	private void IgnorePlayer(NetworkedPlayer np) {
		if (np == null) {
			return;
		}
		foreach (Collider pc in np.colliders) {
			if (!ignoreColliders.Contains(pc)) {
				Physics.IgnoreCollision(collider, pc, true);
				ignoreColliders.Add(pc);
			}
		}
	}

	private void DoAreaOfEffect() {
		// A radius of zero turns area damage off.
		if (areaOfEffectRadius == 0) {
			return;
		}
		GameObject imp = EffectsManager.Instance.CreateEffect(areaOfEffectWorldEffect, transform.position, Quaternion.identity, null);
		if (imp != null) {
			// The visual effect is scaled by the radius.
			imp.transform.localScale = Vector3.one * areaOfEffectRadius;
		}

		if (isAuthority) {
			int count = Physics.OverlapSphereNonAlloc(transform.position, areaOfEffectRadius, areaOfEffectResults);
			if (count > areaOfEffectResults.Length) {
				count = areaOfEffectResults.Length;
			}
			for (int i = 0; i < count; i++) {
				// Players already in hitPlayers are skipped, so a player hit directly is not
				// damaged again by the blast.
				if (ColliderDictionaryManager.Instance.TryGet(areaOfEffectResults[i], out hitPlayer_aoe) && !hitPlayers.Contains(hitPlayer_aoe)) {
					if (hitPlayer_aoe != null && !hitPlayer_aoe.IsTeammate(shooter)) {
						// The line of sight runs from the blast centre to 0.6 above the player's
						// origin, and obstacles block it. A shooter caught in the blast who isn't
						// counted as a teammate takes a tenth, so 50 becomes 5.
						if (!Physics.Linecast(transform.position, hitPlayer_aoe.transform.position + Vector3.up * .6f, obstacleMask)) {
							hitPlayer_aoe.photonView.RPC("MeleeHitCheck", PhotonTargets.All,
								hitPlayer_aoe == shooter ? damage * .1f : damage,
								Vector3.zero,
								(hitPlayer_aoe.transform.position - transform.position).normalized, 
								shooter.photonView.viewID, 
								shooter.AiPhotonViewId(), 
								(int) areaOfEffectPlayerEffect,
								effect
							);
							hitPlayers.Add(hitPlayer_aoe);
						}
					} else if (hitPlayer_aoe != null && shooter == NetworkedPlayer.myPlayer) {
						hitPlayer_aoe.ShowTeammateMarker();
					}
				}
			}
		}
	}

	private void PlayBounceSound() {
		// Bounce sounds are rate-limited to one per 0.2 seconds.
		if (Time.time - lastBounceSound < .2f) { return; }
		SoundManager.PlaySoundAt(bounceSound, transform.position, 1);
		lastBounceSound = Time.time;
	}

	private IEnumerator DelayThenDestroyPooled() {
		// Only the first call tears down; later calls end at once.
		if (!destroying) {
			destroying = true;

			// Collisions and motion stop while the stopped particles fade.
			collider.enabled = false;
			rigidbody.constraints = RigidbodyConstraints.FreezeAll;
			foreach (MeshRenderer meshRenderer in meshRenderers) {
				meshRenderer.enabled = false;
			}

			foreach (TrailRenderer trailRenderer in trailRenderers) {
				trailRenderer.enabled = false;
			}

			foreach (ParticleSystem partSys in particleSystems) {
				partSys.Stop();
			}
			yield return Util.WaitForSeconds(destroyDelay, 0.1f);
			DestroyPooled();
		}
	}

	private void DestroyPooled() {
		// Physics state is reset even when the instance is not active.
		collidedWithPlayer = false;
		collider.enabled = true;
		rigidbody.constraints = RigidbodyConstraints.None;
		// An infinite recycle time keeps the expiry check in FixedUpdate false until the next
		// Init.
		recycleTime = float.PositiveInfinity;

		if (!active) {
			return;
		}
		active = false;

		ObjectPoolManager.DestroyPooled(gameObject);
		if (ignoreColliders != null) {
			foreach (Collider ignoreCollider in ignoreColliders) {
				if (ignoreCollider != null) {
					// Restored pairs let the next user of this pooled object collide with these
					// colliders again.
					Physics.IgnoreCollision(collider, ignoreCollider, false);
				}
			}
		}

		foreach (ParticleSystem partSys in particleSystems) {
			if (partSys != null) {
				// Leftover particles are cleared so they don't reappear on reuse.
				partSys.Clear();
			}
		}
		destroying = false;
	}
}
