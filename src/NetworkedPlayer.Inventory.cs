/*
 * Tracks the local player's nearby pickups and carried consumables, and keeps capacities, stats
 * and the HUD consistent with what is equipped. The comparison methods keep lists of nearby
 * pickups sorted by squared distance, so index 0 is the nearest, and tell the UI only when that
 * nearest entry changes. Ammo and health-pack pickups are requested from the master client by RPC,
 * and the master answers through GiveAmmo or GiveHealthPickup. Those methods clamp counts to
 * capacity and record each pickup's view id, so shrinking capacities can later ask the master
 * client to drop those same pickups again. Most paths act only when photonView.isMine, and HUD
 * calls are further limited to AiPhotonViewId() below zero.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Photon;
using ExitGames.Client.Photon;
using UnityEngine.Networking;

public partial class NetworkedPlayer : Photon.PunBehaviour {

	/// <summary>
	/// Removes a pickup from its clothing type's nearby list, re-sorts the rest by distance and
	/// updates the comparison UI if the nearest one changed. It returns early for non-owned views
	/// and when AiPhotonViewId() is zero or more. Unlike the register methods, a null newBest is
	/// still sent, which clears the comparison once the last nearby pickup of a type is removed.
	/// </summary>
	public void DeregisterClothingForComparison (ClothingPickup clothingPickup) {
		if (!photonView.isMine || AiPhotonViewId () >= 0) {
			return;
		}
		if (clothingPickup == null || clothingPickup.descriptor == null) {
			return;
		}
		// An empty list is created for a type not seen before, so the indexer on the next line
		// cannot throw KeyNotFoundException.
		if (!proximalClothingPickups.ContainsKey (clothingPickup.descriptor.type)) {
			proximalClothingPickups.Add (clothingPickup.descriptor.type, new List<ClothingPickup> ());
		}
		List<ClothingPickup> pickupList = proximalClothingPickups [clothingPickup.descriptor.type];
		// The nearest entry is captured before the list changes so the method can tell afterwards
		// whether the nearest pickup changed.
		ClothingPickup oldBest = null;
		ClothingPickup newBest = null;
		if (pickupList.Count > 0) {
			oldBest = pickupList [0];
		}
		if (pickupList.Contains (clothingPickup)) {
			pickupList.Remove (clothingPickup);
		}
		// The list is re-sorted on every call because the player moves between calls. Squared
		// distance gives the same order as real distance without a square root.
		pickupList.Sort (delegate (ClothingPickup p1, ClothingPickup p2) {
			return Vector3.SqrMagnitude (p1.transform.position - transform.position).CompareTo (Vector3.SqrMagnitude (p2.transform.position - transform.position));
		});
		if (pickupList.Count > 0) {
			newBest = pickupList [0];
		}
		// This is a reference comparison. If the same pickup is still nearest, no UI call is made.
		// While the player is on a dino, null is sent in place of the pickup.
		if (oldBest != newBest) {
			UIManager.Instance ().SetClothingComparison (clothingPickup.descriptor.type, IsOnDino () ? null : newBest);
		}
	}

	/// <summary>
	/// Adds a weapon pickup to its type's nearby list without duplicates, re-sorts by distance and,
	/// if the nearest pickup changed, refreshes the weapon comparison and that type's ammo readout
	/// with the current count and capacities.
	/// </summary>
	public void RegisterWeaponForComparison (WeaponPickup weaponPickup) {
		if (!photonView.isMine || AiPhotonViewId () >= 0) {
			return;
		}
		if (weaponPickup == null || weaponPickup.gunDescriptor == null) {
			return;
		}
		if (!proximalWeaponPickups.ContainsKey (weaponPickup.gunDescriptor.type)) {
			proximalWeaponPickups.Add (weaponPickup.gunDescriptor.type, new List<WeaponPickup> ());
		}
		List<WeaponPickup> pickupList = proximalWeaponPickups [weaponPickup.gunDescriptor.type];
		WeaponPickup oldBest = null;
		WeaponPickup newBest = null;
		if (pickupList.Count > 0) {
			oldBest = pickupList [0];
		}
		if (!pickupList.Contains(weaponPickup)) {
			pickupList.Add (weaponPickup);
		}
		pickupList.Sort (delegate (WeaponPickup p1, WeaponPickup p2) {
			return Vector3.SqrMagnitude (p1.transform.position - transform.position).CompareTo (Vector3.SqrMagnitude (p2.transform.position - transform.position));
		});
		if (pickupList.Count > 0) {
			newBest = pickupList [0];
		}
		if (oldBest != newBest && newBest != null) {
			UIManager.Instance ().SetWeaponComparison (weaponPickup.gunDescriptor.type, IsOnDino () ? null : newBest);
			// The ammo readout is refreshed only for LIGHT, MEDIUM and HEAVY. A MELEE pickup
			// matches no case, so only its comparison is updated.
			switch (weaponPickup.gunDescriptor.type) {
			case Weapon.Type.LIGHT:
				UIManager.Instance ().UpdateAmmo (Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
				break;
			case Weapon.Type.MEDIUM:
				UIManager.Instance ().UpdateAmmo (Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
				break;
			case Weapon.Type.HEAVY:
				UIManager.Instance ().UpdateAmmo (Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
				break;
			}
		}
	}

	/// <summary>
	/// Mirrors RegisterWeaponForComparison but removes the pickup. Because there is no null check
	/// on newBest, removing the last pickup of a type sends null to the comparison UI and still
	/// refreshes that type's ammo readout.
	/// </summary>
	public void DeregisterWeaponForComparison (WeaponPickup weaponPickup) {
		if (!photonView.isMine || AiPhotonViewId () >= 0) {
			return;
		}
		if (weaponPickup == null || weaponPickup.gunDescriptor == null) {
			return;
		}
		if (!proximalWeaponPickups.ContainsKey (weaponPickup.gunDescriptor.type)) {
			proximalWeaponPickups.Add (weaponPickup.gunDescriptor.type, new List<WeaponPickup> ());
		}
		List<WeaponPickup> pickupList = proximalWeaponPickups [weaponPickup.gunDescriptor.type];
		WeaponPickup oldBest = null;
		WeaponPickup newBest = null;
		if (pickupList.Count > 0) {
			oldBest = pickupList [0];
		}
		if (pickupList.Contains (weaponPickup)) {
			pickupList.Remove (weaponPickup);
		}
		pickupList.Sort (delegate (WeaponPickup p1, WeaponPickup p2) {
			return Vector3.SqrMagnitude (p1.transform.position - transform.position).CompareTo (Vector3.SqrMagnitude (p2.transform.position - transform.position));
		});
		if (pickupList.Count > 0) {
			newBest = pickupList [0];
		}
		if (oldBest != newBest) {
			UIManager.Instance ().SetWeaponComparison (weaponPickup.gunDescriptor.type, IsOnDino () ? null : newBest);
			switch (weaponPickup.gunDescriptor.type) {
			case Weapon.Type.LIGHT:
				UIManager.Instance ().UpdateAmmo (Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
				break;
			case Weapon.Type.MEDIUM:
				UIManager.Instance ().UpdateAmmo (Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
				break;
			case Weapon.Type.HEAVY:
				UIManager.Instance ().UpdateAmmo (Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
				break;
			}
		}
	}

	/// <summary>
	/// Health pickups share one list, proximalHealthPickups, rather than one list per type, so the
	/// comparison shows the single nearest health pickup of any kind.
	/// </summary>
	public void RegisterHealthPickupForComparison (HealthPickup healthPickup) {
		if (!photonView.isMine || AiPhotonViewId () >= 0) {
			return;
		}
		if (healthPickup == null ) {
			return;
		}
		HealthPickup oldBest = null;
		HealthPickup newBest = null;
		if (proximalHealthPickups.Count > 0) {
			oldBest = proximalHealthPickups [0];
		}
		if (!proximalHealthPickups.Contains (healthPickup)) {
			proximalHealthPickups.Add (healthPickup);
		}
		proximalHealthPickups.Sort (delegate (HealthPickup p1, HealthPickup p2) {
			return Vector3.SqrMagnitude (p1.transform.position - transform.position).CompareTo (Vector3.SqrMagnitude (p2.transform.position - transform.position));
		});
		if (proximalHealthPickups.Count > 0) {
			newBest = proximalHealthPickups [0];
		}
		if (oldBest != newBest && newBest != null) {
			UIManager.Instance ().SetHealthPickupComparison(IsOnDino () ? null : newBest);
		}
	}

	/// <summary>
	/// Removes a health pickup and re-sorts. When the list empties, newBest is null and the
	/// comparison is cleared.
	/// </summary>
	public void DeregisterHealthPickupForComparison (HealthPickup healthPickup) {
		if (!photonView.isMine || AiPhotonViewId () >= 0) {
			return;
		}
		if (healthPickup == null) {
			return;
		}
		HealthPickup oldBest = null;
		HealthPickup newBest = null;
		if (proximalHealthPickups.Count > 0) {
			oldBest = proximalHealthPickups [0];
		}
		if (proximalHealthPickups.Contains(healthPickup)) {
			proximalHealthPickups.Remove (healthPickup);
		}
		proximalHealthPickups.Sort (delegate(HealthPickup p1, HealthPickup p2) {
			return Vector3.SqrMagnitude (p1.transform.position - transform.position).CompareTo (Vector3.SqrMagnitude (p2.transform.position - transform.position));
		});
		if (proximalHealthPickups.Count > 0) {
			newBest = proximalHealthPickups [0];
		}
		if (oldBest != newBest) {
			UIManager.Instance().SetHealthPickupComparison(IsOnDino() ? null : newBest);
		}
	}

	/// <summary>
	/// Trims carried health packs down to healthPackCapacity. For each excess pack it takes the
	/// oldest recorded pickup id and asks the master client to drop that pickup half a unit above
	/// the player. For example, 5 packs with capacity 3 and ids [a,b,c,d,e] drop a and b, leaving 3
	/// packs.
	/// </summary>
	private void UpdateConsumableCapacities () {
		if (!photonView.isMine) {
			return;
		}
		int newHealthPackCapacity = healthPackCapacity;
		if (healthPacks > newHealthPackCapacity) {
			int dropCount = healthPacks - newHealthPackCapacity;
			// The loop also stops when no ids remain. With 5 packs, capacity 3 and one recorded
			// id, only one pickup is dropped, but healthPacks is still set to 3.
			while (dropCount > 0 && healthPickupIds.Count > 0) {
				int removeId = healthPickupIds [0];
				Arena.Current ().photonView.RPC ("DropHealthPickup", PhotonTargets.MasterClient, transform.position + Vector3.up * 0.5f, transform.rotation, removeId);
				dropCount--;
				healthPickupIds.Remove(removeId);
			}
			healthPacks = newHealthPackCapacity;
		}
		healthPackCapacity = newHealthPackCapacity;

		// AI-controlled players skip the HUD, since the HUD belongs to the local human player.
		if (AiPhotonViewId () < 0) {
			UIManager.Instance ().UpdateHealthPacks (healthPacks, healthPackCapacity);
		}
	}

	/// <summary>
	/// Sums armor and speed over the five clothing slots head, face, body, legs and feet; the
	/// backpack is not counted. Clothing.Actual* then converts the sums into damageResistance,
	/// speedMultiplier and visibilityMultiplier. visibility is never added to, so ActualVisibility
	/// always receives 0.
	/// </summary>
	void UpdateClothingStats () {
		float armor = 0;
		float speed = 0;
		float visibility = 0;
		if (headDescriptor != null) {
			armor += headDescriptor.armorStat;
			speed += headDescriptor.speedStat;
		}
		if (faceDescriptor != null) {
			armor += faceDescriptor.armorStat;
			speed += faceDescriptor.speedStat;

		}
		if (bodyDescriptor != null) {
			armor += bodyDescriptor.armorStat;
			speed += bodyDescriptor.speedStat;
		}
		if (legsDescriptor != null) {
			armor += legsDescriptor.armorStat;
			speed += legsDescriptor.speedStat;
		}
		if (feetDescriptor != null) {
			armor += feetDescriptor.armorStat;
			speed += feetDescriptor.speedStat;
		}

		// Upgrade-level bonuses from GameController apply only to the owned, non-AI player, so
		// remote copies and AI players get clothing stats alone.
		if (photonView.isMine && AiPhotonViewId () < 0) {
			armor += Clothing.ArmorBonus (GameController.armorLevel);
			speed += Clothing.SpeedBonus (GameController.speedLevel);
		}

		damageResistance = Clothing.ActualArmor (armor);
		speedMultiplier = Clothing.ActualSpeed (speed);
		visibilityMultiplier = Clothing.ActualVisibility (visibility);

		// Animation playback speed follows SpeedMultiplier(), so a faster loadout also speeds up
		// the animations.
		if (animator != null) {
			animator.speed = SpeedMultiplier ();
		}

		if (photonView.isMine && AiPhotonViewId () < 0) {
			// Any running FOV job is killed before a new one starts, so two jobs never animate the
			// camera at the same time.
			if (wideViewJob != null) {
				wideViewJob.Kill ();
			}
			wideViewJob = new Job (ChangeCameraFov(visibilityMultiplier), true);
		}
	}

	/// <summary>
	/// Recomputes each ammo type's capacity from the equipped weapon descriptor's capacity. Bonus
	/// capacities are computed as 0 on every path. A type is touched only when its descriptor is
	/// set and its capacity or bonus changed; with no weapon of that type, the old capacity stays
	/// as it was.
	/// </summary>
	void UpdateAmmoCapacities () {
		if (!photonView.isMine) {
			return;
		}
		int oldSmgCapacity = smgCapacity;
		int oldShotgunCapacity = shotgunCapacity;
		int oldRifleCapacity = rifleCapacity;
		int newSmgCapacity = 0;
		int newShotgunCapacity = 0;
		int newRifleCapacity = 0;
		int oldSmgBonusCapacity = smgBonusCapacity;
		int oldShotgunBonusCapacity = shotgunBonusCapacity;
		int oldRifleBonusCapacity = rifleBonusCapacity;
		int newSmgBonusCapacity = 0;
		int newShotgunBonusCapacity = 0;
		int newRifleBonusCapacity = 0;


		if (lightDescriptor != null) {
			newSmgCapacity = lightDescriptor.capacity;
		}
		if (mediumDescriptor != null) {
			newShotgunCapacity = mediumDescriptor.capacity;
		}
		if (heavyDescriptor != null) {
			newRifleCapacity = heavyDescriptor.capacity;
		}
		if (lightDescriptor == null) {
			newSmgBonusCapacity = 0;
		}
		if (mediumDescriptor == null) {
			newShotgunBonusCapacity = 0;
		}
		if (heavyDescriptor == null) {
			newRifleBonusCapacity = 0;
		}

		if (lightDescriptor != null && (newSmgCapacity != oldSmgCapacity || newSmgBonusCapacity != oldSmgBonusCapacity)) {
			smgCapacity = newSmgCapacity;
			smgBonusCapacity = newSmgBonusCapacity;

			// Ammo above the new limit is dropped and the count clamped. For example, with
			// lightAmmo 40 and a new smgCapacity of 30, DropExtraAmmo(10, LIGHT) runs and
			// lightAmmo becomes 30.
			if (lightAmmo > smgCapacity+smgBonusCapacity) {
				DropExtraAmmo (lightAmmo - (smgCapacity+smgBonusCapacity), Weapon.Type.LIGHT);
				lightAmmo = smgCapacity+smgBonusCapacity;
			}
			if (AiPhotonViewId () < 0) {
				UIManager.Instance ().UpdateAmmo (Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
			}
		}
		if (mediumDescriptor != null && (newShotgunCapacity != oldShotgunCapacity || newShotgunBonusCapacity != oldShotgunBonusCapacity)) {
			shotgunCapacity = newShotgunCapacity;
			shotgunBonusCapacity = newShotgunBonusCapacity;

			if (mediumAmmo > shotgunCapacity+shotgunBonusCapacity) {
				DropExtraAmmo (mediumAmmo - (shotgunCapacity+shotgunBonusCapacity), Weapon.Type.MEDIUM);
				mediumAmmo = shotgunCapacity+shotgunBonusCapacity;
			}
			if (AiPhotonViewId () < 0) {
				UIManager.Instance ().UpdateAmmo (Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
			}
		}
		if (heavyDescriptor != null && (newRifleCapacity != oldRifleCapacity || newRifleBonusCapacity != oldRifleBonusCapacity)) {
			rifleCapacity = newRifleCapacity;
			rifleBonusCapacity = newRifleBonusCapacity;
			if (heavyAmmo > rifleCapacity+rifleBonusCapacity) {
				DropExtraAmmo (heavyAmmo - (rifleCapacity+rifleBonusCapacity), Weapon.Type.HEAVY);
				heavyAmmo = rifleCapacity+rifleBonusCapacity;
			}
			if (AiPhotonViewId () < 0) {
				UIManager.Instance ().UpdateAmmo (Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
			}
		}

		// Runs only after all three capacities are final, so it works against the new limits.
		TryGrabAmmo ();
	}

	/// <summary>
	/// Drops whole ammo pickups back into the world through the master client, using the view ids
	/// recorded by GiveAmmo, oldest first. Types without an id list, such as MELEE, return at once.
	/// </summary>
	void DropExtraAmmo (int amount, Weapon.Type ofType) {
		List<int> pickupIds = null;
		switch (ofType) {
		case Weapon.Type.LIGHT:
			pickupIds = smgAmmoPickupIds;
			break;
		case Weapon.Type.MEDIUM:
			pickupIds = shotgunAmmoPickupIds;
			break;
		case Weapon.Type.HEAVY:
			pickupIds = rifleAmmoPickupIds;
			break;
		default:
			return;
		}
		// Only full pickups are dropped. If AmmoAmount(ofType) is 10 and amount is 25, two pickups
		// are dropped; the remaining 5 is lost, because the caller clamps the count anyway. The
		// loop also stops when no recorded ids remain. Each drop gets a random yaw.
		while (amount >= AmmoPickup.AmmoAmount(ofType) && pickupIds.Count > 0) {
			int removeId = pickupIds [0];
			Arena.Current ().photonView.RPC ("DropAmmoPickup", PhotonTargets.MasterClient, transform.position + Vector3.up * 0.5f, Quaternion.Euler (0, UnityEngine.Random.Range (0f, 360f), 0), removeId);
			pickupIds.Remove (removeId);
			amount -= AmmoPickup.AmmoAmount (ofType);
		}
	}

	/// <summary>
	/// Weapon types without an ammo counter, such as MELEE, always report ammo available.
	/// </summary>
	public bool CheckAmmo (Weapon.Type forWeaponType) {
		switch (forWeaponType) {
		case Weapon.Type.LIGHT:
			return lightAmmo > 0;
		case Weapon.Type.MEDIUM:
			return mediumAmmo > 0 ;
		case Weapon.Type.HEAVY:
			return heavyAmmo > 0;
		default:
			return true;
		}
	}

	/// <summary>
	/// Consumes one round for the given gun type and returns whether a shot is allowed. Negative
	/// counts are first clamped to 0. An empty count hides the consumable object and returns false.
	/// Only the owning view decrements the count, so on other views it returns true without
	/// changing the count.
	/// </summary>
	public bool SpendAmmo (Weapon.Type forGunType) {
		if (forGunType == Weapon.Type.MELEE) {
			return true;
		}
		if (lightAmmo < 0) {
			lightAmmo = 0;
		}
		if (mediumAmmo < 0) {
			mediumAmmo = 0;
		}
		if (heavyAmmo < 0) {
			heavyAmmo = 0;
		}
		switch (forGunType) {
		case Weapon.Type.LIGHT:
			if (lightAmmo <= 0 ) {
				HideConsumableWeapon ();
				return false;
			}
			if (photonView.isMine) {
				lightAmmo -= 1;
				if (lightAmmo <= 0) {
					HideConsumableWeapon ();
				}
				// The HUD is updated only when this instance is myPlayer, so AI players and remote
				// copies never touch it.
				if (this == myPlayer) {
					UIManager.Instance().UpdateAmmo(Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
				}
			}
			return true;
		case Weapon.Type.MEDIUM:
			if (mediumAmmo <= 0 ) {
				HideConsumableWeapon ();
				return false;
			}
			if (photonView.isMine) {
				mediumAmmo -= 1;
				if (mediumAmmo <= 0) {
					HideConsumableWeapon ();
				}
				if (this == myPlayer) {
					UIManager.Instance().UpdateAmmo(Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
				}
			}
			return true;
		case Weapon.Type.HEAVY:
			if (heavyAmmo <= 0 ) {
				HideConsumableWeapon ();
				return false;
			}
			if (photonView.isMine) {
				heavyAmmo -= 1;
				if (heavyAmmo <= 0) {
					HideConsumableWeapon ();
				}
				if (this == myPlayer) {
					UIManager.Instance().UpdateAmmo(Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
				}
			}
			return true;
		}
		return true;
	}

    /// <summary>
    /// For each ammo kind the crate holds, asks the master client for that ammo only if a weapon of
    /// that type is equipped and its count is below capacity plus bonus. Otherwise a human player
    /// sees a denial on the HUD.
    /// </summary>
    public void TryGetAmmo (CratePickup cratePickup) {
		if (!photonView.isMine) {
			return;
		}
		if (cratePickup.lightAmmo) {
			if (lightDescriptor != null && lightAmmo < smgCapacity + smgBonusCapacity) {
				cratePickup.photonView.RPC ("RequestAmmo", PhotonTargets.MasterClient, photonView.viewID, Weapon.Type.LIGHT);
			} else if (AiPhotonViewId () < 0) {
				UIManager.Instance().DidDenyAmmo(Weapon.Type.LIGHT);
			}
		}
		if (cratePickup.mediumAmmo) {
			if (mediumDescriptor != null && mediumAmmo < shotgunCapacity + shotgunBonusCapacity) {
				cratePickup.photonView.RPC ("RequestAmmo", PhotonTargets.MasterClient, photonView.viewID, Weapon.Type.MEDIUM);
			} else if (AiPhotonViewId () < 0) {
				UIManager.Instance().DidDenyAmmo(Weapon.Type.MEDIUM);
			}
		}
		if (cratePickup.heavyAmmo) {
			if (heavyDescriptor != null && heavyAmmo < rifleCapacity + rifleBonusCapacity) {
				cratePickup.photonView.RPC ("RequestAmmo", PhotonTargets.MasterClient, photonView.viewID, Weapon.Type.HEAVY);
			} else if (AiPhotonViewId () < 0) {
				UIManager.Instance().DidDenyAmmo(Weapon.Type.HEAVY);
			}
		}
	}

	/// <summary>
	/// Requests a single ammo pickup from the master client. It ignores hidden pickups and does
	/// nothing while the player is on a dino. The HUD tells apart a full count (DidDenyAmmo) from
	/// having no weapon of that type (DidDenyAmmoNoWeapon).
	/// </summary>
	public void TryGetAmmo (AmmoPickup ammoPickup) {
		if (!photonView.isMine) {
			return;
		}
		if (ammoPickup == null || ammoPickup.IsHidden ()) {
			return;
		}
		if (IsOnDino () ) {
			return;
		}
		switch (ammoPickup.ammoType) {
		case Weapon.Type.LIGHT:
			if (lightDescriptor != null) {
				if (lightAmmo < smgCapacity + smgBonusCapacity) {
					ammoPickup.photonView.RPC ("PickUp", PhotonTargets.MasterClient, photonView.viewID);
				} else if (AiPhotonViewId () < 0) {
					UIManager.Instance().DidDenyAmmo(Weapon.Type.LIGHT);
				}
			} else if (AiPhotonViewId () < 0) {
				UIManager.Instance().DidDenyAmmoNoWeapon(Weapon.Type.LIGHT);
			}
			break;
		case Weapon.Type.MEDIUM:
			if (mediumDescriptor != null) {
				if (mediumAmmo < shotgunCapacity + shotgunBonusCapacity) {
					ammoPickup.photonView.RPC ("PickUp", PhotonTargets.MasterClient, photonView.viewID);
				} else if (AiPhotonViewId () < 0) {
					UIManager.Instance().DidDenyAmmo(Weapon.Type.MEDIUM);
				}
			} else if (AiPhotonViewId () < 0) {
				UIManager.Instance().DidDenyAmmoNoWeapon(Weapon.Type.MEDIUM);
			}
			break;
		case Weapon.Type.HEAVY:
			if (heavyDescriptor != null) {
				if (heavyAmmo < rifleCapacity + rifleBonusCapacity) {
					ammoPickup.photonView.RPC ("PickUp", PhotonTargets.MasterClient, photonView.viewID);
				} else if (AiPhotonViewId () < 0) {
					UIManager.Instance().DidDenyAmmo(Weapon.Type.HEAVY);
				}
			} else if (AiPhotonViewId () < 0) {
				UIManager.Instance().DidDenyAmmoNoWeapon(Weapon.Type.HEAVY);
			}
			break;
		}

	}

	/// <summary>
	/// Master-client reply that grants ammo. It runs only on the owning view. ammoType arrives as
	/// an int and is cast back to Weapon.Type. The count is clamped to capacity plus bonus, and
	/// gainedAmmo is the amount that actually fit. For example, 25 of 30 plus 10 gives 30 and a
	/// gain of 5, so the popup shows 5. A full count gains 0 and shows no popup.
	/// </summary>
	[PunRPC]
	protected void GiveAmmo (int ammoType, int ammoAmount, Vector3 position, int pickupViewId) {
		if (!photonView.isMine) {
			return;
		}

		Weapon.Type type = (Weapon.Type)ammoType;

		int oldAmmo;
		int gainedAmmo = ammoAmount;
		switch (type) {
		case Weapon.Type.LIGHT:
			oldAmmo = lightAmmo;
			lightAmmo += ammoAmount;
			if (lightAmmo > smgCapacity + smgBonusCapacity) {
				lightAmmo = smgCapacity + smgBonusCapacity;
			}
			gainedAmmo = lightAmmo - oldAmmo;

			// The consumable object is shown again only if the held weapon uses this ammo type,
			// which undoes the hide that SpendAmmo applies at zero.
			if (lightAmmo > 0 && weapon != null && weapon.type == Weapon.Type.LIGHT) {
				ShowConsumableWeapon ();
			}

			if (AiPhotonViewId () < 0) {
				UIManager.Instance().UpdateAmmo(Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
				if (gainedAmmo > 0) {
					PrefabFactory.Instance.CreatePickupUI (AmmoPickupUI.IndicatorType.SMG, gainedAmmo, position);
					UIManager.Instance().DidGetAmmo(Weapon.Type.LIGHT);
				}
			}
			// A negative pickupViewId records nothing. Recorded ids are not duplicated and are
			// what DropExtraAmmo later drops.
			if (pickupViewId >= 0 && !smgAmmoPickupIds.Contains (pickupViewId)) {
				smgAmmoPickupIds.Add (pickupViewId);
			}
			break;
		case Weapon.Type.MEDIUM:
			oldAmmo = mediumAmmo;
			mediumAmmo += ammoAmount;
			if (mediumAmmo > shotgunCapacity + shotgunBonusCapacity) {
				mediumAmmo = shotgunCapacity + shotgunBonusCapacity;
			}
			gainedAmmo = mediumAmmo - oldAmmo;

			if (mediumAmmo > 0 && weapon != null && weapon.type == Weapon.Type.MEDIUM) {
				ShowConsumableWeapon ();
			}

			if (AiPhotonViewId () < 0) {
				UIManager.Instance().UpdateAmmo(Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
				if (gainedAmmo > 0) {
					PrefabFactory.Instance.CreatePickupUI (AmmoPickupUI.IndicatorType.SHOTGUN, gainedAmmo, position);
					UIManager.Instance().DidGetAmmo(Weapon.Type.MEDIUM);
				}
			}
			if (pickupViewId >= 0 && !shotgunAmmoPickupIds.Contains (pickupViewId)) {
				shotgunAmmoPickupIds.Add (pickupViewId);
			}
			break;
		case Weapon.Type.HEAVY:
			oldAmmo = heavyAmmo;
			heavyAmmo += ammoAmount;
			if (heavyAmmo > rifleCapacity + rifleBonusCapacity) {
				heavyAmmo = rifleCapacity + rifleBonusCapacity;
			}
			gainedAmmo = heavyAmmo - oldAmmo;

			if (heavyAmmo > 0 && weapon != null && weapon.type == Weapon.Type.HEAVY) {
				ShowConsumableWeapon ();
			}

			if (AiPhotonViewId () < 0) {
				UIManager.Instance().UpdateAmmo(Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
				if (gainedAmmo > 0) {
					PrefabFactory.Instance.CreatePickupUI (AmmoPickupUI.IndicatorType.RIFLE, gainedAmmo, position);
					UIManager.Instance().DidGetAmmo(Weapon.Type.HEAVY);
				}
			}
			if (pickupViewId >= 0 && !rifleAmmoPickupIds.Contains (pickupViewId)) {
				rifleAmmoPickupIds.Add (pickupViewId);
			}
			break;
		}
	}

	/// <summary>
	/// Master-client reply that grants one health pack. It is ignored when already at capacity, so
	/// this path never exceeds healthPackCapacity. The pickup id is kept for
	/// UpdateConsumableCapacities to drop later.
	/// </summary>
	[PunRPC]
	protected void GiveHealthPickup (int pickupViewId) {
		if (!photonView.isMine || healthPacks >= healthPackCapacity) {
			return;
		}

		healthPacks++;

		if (AiPhotonViewId () < 0) {
			UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
			UIManager.Instance ().DidChangeHealthPickups(healthPacks);
			MissionsManager.Instance().EquippedItem(MissionGoal.EQUIP_HEALTH, Rarity.COMMON, pickupViewId);
		}

		if (!healthPickupIds.Contains (pickupViewId)) {
			healthPickupIds.Add (pickupViewId);
		}
	}

	[PunRPC]
	protected void GiveGrenadePickup (int pickupViewId) {
	}

	/// <summary>
	/// Returns the slots in a fixed order: head, face, body, legs, feet. The backpack is not
	/// included, and any slot may be null.
	/// </summary>
	public Clothing.ClothingComboDescriptor[] ClothingDescriptors () {
		return new Clothing.ClothingComboDescriptor[] {
			headDescriptor,
			faceDescriptor,
			bodyDescriptor,
			legsDescriptor,
			feetDescriptor
		};
	}

	/// <summary>
	/// Returns the slots in a fixed order: melee, light, medium, heavy. Any slot may be null.
	/// </summary>
	public Weapon.WeaponDescriptor[] GunDescriptors () {
		return new Weapon.WeaponDescriptor[] {
			meleeDescriptor,
			lightDescriptor,
			mediumDescriptor,
			heavyDescriptor
		};
	}

	public bool HasHealthPackSpace () {
		return healthPacks < healthPackCapacity;
	}

	/// <summary>
	/// Decides whether a pickup is worth going for, given a desperation value. Dinosaur pickups
	/// always count. For gear, an empty slot always counts; otherwise the needed rarity gain
	/// depends on desperation. Ammo counts while below capacity, health packs and grenades are
	/// judged against a desperation-scaled target, and crates count if any item inside counts.
	/// </summary>
	public bool IsPickupWorthwhile (IWorldPickup iPickup, float desperation) {
		if (iPickup == null) {
			return false;
		}
		if (iPickup.GetWorldDinosaur() != null) {
			return true;
		}
		WorldPickup pickup = iPickup.GetWorldPickup ();
		if (pickup == null) {
			return false;
		}
		if (pickup is WeaponPickup) {
			WeaponPickup weaponPickup = (WeaponPickup)pickup;
			Rarity currentRarity = Rarity.COUNT;
			if (weaponPickup.gunDescriptor == null) {
				return false;
			}
			switch (weaponPickup.gunDescriptor.type) {
			case Weapon.Type.MELEE:
				if (meleeDescriptor != null) {
					currentRarity = meleeDescriptor.rarity;
				}
				break;
			case Weapon.Type.LIGHT:
				if (lightDescriptor != null) {
					currentRarity = lightDescriptor.rarity;
				}
				break;
			case Weapon.Type.MEDIUM:
				if (mediumDescriptor != null) {
					currentRarity = mediumDescriptor.rarity;
				}
				break;
			case Weapon.Type.HEAVY:
				if (heavyDescriptor != null) {
					currentRarity = heavyDescriptor.rarity;
				}
				break;
			}
			if (currentRarity == Rarity.COUNT) {
				return true;
			}
			if (desperation > 0.7f) {
				return (int)weaponPickup.gunDescriptor.rarity > (int)currentRarity;
			}
			// Below the 0.7 threshold a pickup must be at least two rarity steps above the
			// equipped one and desperation must exceed 0.3. With rarity 1 equipped, a
			// rarity 2 pickup counts only above 0.7, while a rarity 3 pickup also counts above
			// 0.3.
			return desperation > 0.3f && (int)weaponPickup.gunDescriptor.rarity > (int)currentRarity + 1;
		} else if (pickup is ClothingPickup) {
			ClothingPickup clothingPickup = (ClothingPickup)pickup;
			Rarity currentRarity = Rarity.COUNT;
			if (clothingPickup.descriptor == null) {
				return false;
			}
			switch (clothingPickup.descriptor.type) {
			case Clothing.Type.HEAD_ARMOR:
				if (headDescriptor != null) {
					currentRarity = headDescriptor.rarity;
				}
				break;
			case Clothing.Type.MASK:
				if (faceDescriptor != null) {
					currentRarity = faceDescriptor.rarity;
				}
				break;
			case Clothing.Type.BODY_ARMOR:
				if (bodyDescriptor != null) {
					currentRarity = bodyDescriptor.rarity;
				}
				break;
			case Clothing.Type.LEG_ARMOR:
				if (legsDescriptor != null) {
					currentRarity = legsDescriptor.rarity;
				}
				break;
			case Clothing.Type.SHOES:
				if (feetDescriptor != null) {
					currentRarity = feetDescriptor.rarity;
				}
				break;
			case Clothing.Type.BACKPACK:
				if (backpackDescriptor != null) {
					currentRarity = backpackDescriptor.rarity;
				}
				break;
			}
			if (currentRarity == Rarity.COUNT) {
				return true;
			}
			if (desperation > 0.7f) {
				return (int)clothingPickup.descriptor.rarity > (int)currentRarity;
			}
			// Uses the same thresholds as weapons. Above 0.7, any higher rarity counts. Otherwise
			// desperation must exceed 0.3 and the pickup must be at least two rarity steps higher.
			return desperation > 0.3f && (int)clothingPickup.descriptor.rarity > (int)currentRarity + 1;
		} else if (pickup is AmmoPickup) {
			// Ammo types other than LIGHT, MEDIUM and HEAVY fall out of the switch and reach the
			// final return false.
			switch (((AmmoPickup)pickup).ammoType) {
			case Weapon.Type.LIGHT:
				return lightAmmo < smgCapacity + smgBonusCapacity;
			case Weapon.Type.MEDIUM:
				return mediumAmmo < shotgunCapacity + shotgunBonusCapacity;
			case Weapon.Type.HEAVY:
				return heavyAmmo < rifleCapacity + rifleBonusCapacity;
			}
		} else if (pickup is HealthPickup) {
			// The target count scales with desperation. At desperation 0.5 and capacity 3,
			// RoundToInt(1.5) is 2, so the pickup counts only with 0 or 1 packs. At desperation 0
			// the target is 0 and a health pack never counts.
			return healthPacks < Mathf.RoundToInt (desperation * healthPackCapacity);
		} else if (pickup is GrenadePickup) {
			return grenades < Mathf.RoundToInt (desperation * grenadeCapacity);
		} else if (pickup is CratePickup) {
			// Recursive check over the crate's contents, which stops at the first item that
			// counts.
			foreach (WorldPickup childPickup in ((CratePickup)pickup).contents) {
				if (IsPickupWorthwhile (childPickup, desperation)) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Called by SpendAmmo when a count reaches zero. ShowConsumableWeapon reverses it from
	/// GiveAmmo.
	/// </summary>
	public void HideConsumableWeapon () {
		if (weapon != null) {
			weapon.ShowConsumableObject (false);
		}
	}

	public void ShowConsumableWeapon () {
		if (weapon != null) {
			weapon.ShowConsumableObject (true);
		}
	}

	/// <summary>
	/// Movement is locked while the match is frozen or while the player is mounting, lunging or
	/// emoting.
	/// </summary>
	public bool MovementLocked () {
		if (ArMatchManager.freeze) {
			return true;
		}
		if (_mounting || _lunging || _emoting) {
			return true;
		}
		return false;
	}

	public void ShowTeammateMarker () {
		teammateMarkerAnimator.SetTrigger ("HitTeam");
	}

	/// <summary>
	/// These statics are shared by every NetworkedPlayer instance rather than held per player.
	/// Their initial values are -2, -1, an empty string and null.
	/// </summary>
	public static PhotonPlayer leaderPhotonPlayer = null;
	public static int leaderAiPhotonViewId = -2;
	public static string staticHeadId = string.Empty;
	public static int myTeam = -1;

	/// <summary>
	/// Marked Serializable so Unity can serialize it. emoteType starts at -1 until a value is
	/// assigned.
	/// </summary>
	[System.Serializable]
	public class PlayerSetupInfo {
		public string headId;
		public string name;
		public int emoteType = -1;
	}

	/// <summary>
	/// Holds one timed effect together with the shooter ids it came from and the time it has left.
	/// </summary>
	public class LastingEffect {
		public FireEffect.LastingEffectType effectType;
		public int shooterId;
		public int shooterAiPhotonViewId;
		public float timeRemaining;
	}

	/// <summary>
	/// Static lookup from a PhotonView to its NetworkedPlayer, shared by every instance.
	/// </summary>
	protected static Dictionary<PhotonView, NetworkedPlayer> photonViewDictionary = new Dictionary<PhotonView, NetworkedPlayer>();

	private static Dictionary<NetworkedPlayer, float> radii = new Dictionary<NetworkedPlayer, float> ();
}
