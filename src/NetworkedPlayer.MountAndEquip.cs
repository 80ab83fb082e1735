/*
 * Runs a player's dino mount and dismount and the equipping of clothing and weapons as coroutines
 * on NetworkedPlayer. Mounting builds a local BaseDinosaur copy parented to the player; then
 * MountRoutine and DismountRoutine each ease position, body rotation and body height over 0.2 s
 * while pinning that copy in world space. The shared _mounting flag stops a second mount or
 * dismount from starting while one runs. The clothing and weapon routines wait until body exists,
 * store the new descriptor in its slot and ask the master client to drop whatever that slot held
 * as a pickup. They then refresh capacities and, for a locally owned view with a negative
 * AiPhotonViewId(), the UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class NetworkedPlayer : Photon.PunBehaviour {

    /// <summary>
    /// States passed to AnimTransition; this file uses MOUNT_DINO, DISMOUNT_DINO and IDLE.
    /// </summary>
    public enum AnimationState { IDLE, IDLE_SHOOT, WALK_LEFT, WALK_RIGHT, WALK_FORWARD, WALK_BACKWARD, RUN, THROW, PICKUPGUN, PICKUPOTHER, LANDING, HEALING, RIDE_DINO, MOUNT_DINO, DISMOUNT_DINO, HEAL_DINO, NONE }

    public enum VisualEffectType { COIN_PICKUP, HEALTH_PICKUP, XP_PICKUP, LEVEL_UP, PERK_SELECT, CROWN_SHOW, CROWN_HIDE }

    /// <summary>
    /// Dismount coroutine: eases the player from the saddle pose to the dismount pose over
    /// 0.2 seconds, then detaches the dino. Only one mount or dismount runs at a time,
    /// guarded by _mounting.
    /// </summary>
    IEnumerator DismountRoutine(Vector3 playerPosition, Quaternion playerRotation, Vector3 dismountPosition, Quaternion dismountRotation, float dinoHealth)
    {
        // This exit leaves _mounting untouched, so a dismount requested while another mount or
        // dismount runs is dropped, not queued.
        if (this._mounting || this.body == null || this.body.bodyPivot == null)
        {
            yield break;
        }

        this._mounting = true;

        yield return Util.WaitForSeconds(0.1f);

        this.AnimTransition(AnimationState.DISMOUNT_DINO, true);

        yield return Util.WaitForSeconds(0.1f);

        // Snaps the player to the pose sent with the request before easing starts, so pStart
        // matches where the player actually stands.
        this.transform.position = playerPosition;

        if (this.body != null && this.body.bodyPivot != null)
        {
            this.bodyRotation = playerRotation;
            this.body.bodyPivot.rotation = this.bodyRotation;
        }

        this.ForcePlacement();

        Vector3 pStart = playerPosition;
        Vector3 pEnd = dismountPosition;
        Quaternion rStart = playerRotation;
        Quaternion rEnd = dismountRotation;
        // yEnd stays 0, so the body's world height falls to ground level; yStart is also 0 unless
        // IsOnDino() holds, in which case it starts at the saddle top plus saddleOffset.
        float yStart = 0;
        float yEnd = 0;
        if (this.baseDinoObj != null)
        {
            if (this.IsOnDino())
            {
                yStart = this.baseDinoObj.saddleTransform.position.y + this.baseDinoObj.saddleOffset;
            }

            if (this.baseDinoObj != null)
            {
                float t0 = Time.time;
                // The transition lasts 0.2 s, as the mount's does.
                float t1 = t0 + 0.2f;

                // MountRoutine parents the copy to the player, so moving the player would drag it
                // along; these world values are written back each frame to hold it where it stood.
                Vector3 oldPos = this.baseDinoObj.transform.position;
                Quaternion oldRot = this.baseDinoObj.transform.rotation;

                // A dead dino is ragdolled and pooled immediately; baseDinoObj is cleared after
                // this, which is why it is null-checked below.
                if (dinoHealth <= 0)
                {
                    this.baseDinoObj.DropRagdoll(Vector3.zero, this.transform.position, this.transform.rotation);
                    ObjectPoolManager.DestroyPooled(this.baseDinoObj.gameObject);
                    // With the field cleared, every later baseDinoObj check in this routine is
                    // skipped, so only the player is eased off.
                    this.baseDinoObj = null;
                }

                while (Time.time < t1)
                {
                    // Any abort releases _mounting so later mounts are not blocked, but
                    // SetDino(null) is not reached on this exit.
                    if (!this.IsAlive() || this.body == null || this.body.bodyPivot == null || this.photonView == null)
                    {
                        this._mounting = false;
                        yield break;
                    }

                    // InverseLerp clamps to 0..1: 0.05 s into the 0.2 s window gives t = 0.25, a
                    // quarter of the way from pStart to pEnd.
                    float t = Mathf.InverseLerp(t0, t1, Time.time);
                    this.transform.position = Vector3.Lerp(pStart, pEnd, t);
                    this.bodyRotation = Quaternion.Slerp(rStart, rEnd, t);
                    this.body.bodyPivot.rotation = this.bodyRotation;
                    this.body.legsPivot.rotation = this.body.bodyPivot.rotation;
                    // Only the body's world y is eased, from yStart to yEnd; its x and z are kept
                    // as they are.
                    this.body.transform.position = new Vector3(this.body.transform.position.x, Mathf.Lerp(yStart, yEnd, t), this.body.transform.position.z);
                    this.ForcePlacement();

                    if (this.baseDinoObj != null)
                    {
                        this.baseDinoObj.transform.position = oldPos;
                        this.baseDinoObj.transform.rotation = oldRot;
                    }

                    if (this.IsOnDino())
                    {
                        // While IsOnDino() holds, the world dino is also handed the pose recorded
                        // before the loop, every frame.
                        this.currentDino.ForcePlacement(oldPos, oldRot);
                    }

                    yield return null;
                }

                // The last loop frame can stop short of t = 1, so the end pose is set exactly
                // here.
                this.transform.position = pEnd;
                this.bodyRotation = rEnd;
                this.body.bodyPivot.rotation = this.bodyRotation;
                // Resets the body onto the player's origin, dropping the eased world height.
                this.body.transform.localPosition = new Vector3(0, 0, 0);

                if (this.baseDinoObj != null)
                {
                    this.baseDinoObj.transform.position = oldPos;
                    this.baseDinoObj.transform.rotation = oldRot;
                }

                if (this.IsOnDino())
                {
                    this.currentDino.ForcePlacement(oldPos, oldRot);
                }
                // The dino is released from the player and from fireEffect only after the final
                // pin-back.
                this.SetDino(null);
                this.fireEffect.SetDino(null);

                yield return null;

                if (this.baseDinoObj != null)
                {
                    // The copy is returned to the pool one frame after the player has been
                    // released from it.
                    ObjectPoolManager.DestroyPooled(this.baseDinoObj.gameObject);
                }

                // _mounting stays set through this extra 0.1 s, so a new mount cannot begin right
                // as the dismount ends.
                yield return Util.WaitForSeconds(0.1f);

                this._mounting = false;
                this.AnimTransition(AnimationState.IDLE);
            }
        }
        // Without a local dino copy there is nothing to ease off, and the guard is released.
        this._mounting = false;
    }

    /// <summary>
    /// Eases the player onto a dino over 0.2 s after building a local BaseDinosaur copy of it;
    /// every exit after _mounting is set also clears it again.
    /// </summary>
    IEnumerator MountRoutine(WorldDinosaur dino, Vector3 playerPosition, Quaternion playerRotation, Vector3 dinoPosition, Quaternion dinoRotation)
    {
        if (this._mounting || this.body == null || this.body.bodyPivot == null)
        {
            yield break;
        }

        this._mounting = true;

        yield return Util.WaitForSeconds(0.1f);

        // Rechecked after the wait; _mounting is cleared if this exit is taken.
        if (this.body == null || this.body.bodyPivot == null)
        {
            this._mounting = false;
            yield break;
        }

        this.AnimTransition(AnimationState.MOUNT_DINO);

        // A copy left from an earlier mount is pooled before the field is replaced.
        if (this.baseDinoObj != null)
        {
            ObjectPoolManager.DestroyPooled(this.baseDinoObj.gameObject);
        }

        // The copy is created at the world dino's pose, its scale forced to one, then parented
        // with worldPositionStays true so it keeps that pose under the player.
        this.baseDinoObj = Instantiate(dino.basePrefab, dino.transform.position, dino.transform.rotation).GetComponent<BaseDinosaur>();
        this.baseDinoObj.transform.localScale = Vector3.one;
        this.baseDinoObj.transform.SetParent(this.transform, true);
        this.baseDinoObj.health = dino.currentHealth;

        this.fireEffect.SetDino(this.baseDinoObj);
        this.baseDinoObj.ToggleColliders(false);
        this.baseDinoObj.SetWorldCounterpart(dino);
        dino.MatchAnimations(this.baseDinoObj);

        Util.MaximizeBoundsForAR(this.baseDinoObj.gameObject);

        // This pose is written back each frame of the ease, because moving the parent player would
        // otherwise carry the copy along.
        Vector3 dinoPos = this.baseDinoObj.transform.position;
        Quaternion dinoRot = this.baseDinoObj.transform.rotation;

        this.SetDino(dino);

        // The dino prompt is cleared only for the local player.
        if (this == NetworkedPlayer.myPlayer)
        {
            UIManager.Instance().SetDinoPrompt(null);
        }

        float t0 = Time.time;
        float t1 = t0 + 0.2f;

        // Position eases to the world dino's position, body rotation from the current pivot
        // rotation to the dino's, and body world height from 0 to the saddle.
        Vector3 pStart = this.transform.position;
        Vector3 pEnd = dino.transform.position;
        Quaternion rStart = this.body.bodyPivot.rotation;
        Quaternion rEnd = dino.transform.rotation;
        float yStart = 0;
        float yEnd = this.baseDinoObj.saddleTransform.position.y + this.baseDinoObj.saddleOffset;

        while (Time.time < t1)
        {
            if (!this.IsAlive() || this.body == null || this.body.bodyPivot == null || this.photonView == null)
            {
                this._mounting = false;
                yield break;
            }

            // Re-read every frame so the target height follows saddleTransform if it moves during
            // the ease.
            yEnd = this.baseDinoObj.saddleTransform.position.y + this.baseDinoObj.saddleOffset;

            float t = Mathf.InverseLerp(t0, t1, Time.time);
            this.transform.position = Vector3.Lerp(pStart, pEnd, t);
            this.bodyRotation = Quaternion.Slerp(rStart, rEnd, t);
            this.body.bodyPivot.rotation = this.bodyRotation;
            this.body.legsPivot.rotation = this.body.bodyPivot.rotation;
            this.body.transform.position = new Vector3(this.body.transform.position.x, Mathf.Lerp(yStart, yEnd, t), this.body.transform.position.z);
            this.ForcePlacement();

            this.baseDinoObj.transform.position = dinoPos;
            this.baseDinoObj.transform.rotation = dinoRot;

            yield return null;
        }

        // Final snap, since the last loop frame can stop short of t = 1.
        yEnd = this.baseDinoObj.saddleTransform.position.y + this.baseDinoObj.saddleOffset;

        this.transform.position = pEnd;
        this.bodyRotation = rEnd;
        this.body.bodyPivot.rotation = this.bodyRotation;
        this.body.transform.position = new Vector3(this.body.transform.position.x, yEnd, this.body.transform.position.z);

        this.baseDinoObj.transform.position = dinoPos;
        this.baseDinoObj.transform.rotation = dinoRot;

        yield return Util.WaitForSeconds(0.1f);

        // _mounting is released after a 0.1 s settle, before the last placement step.
        this._mounting = false;

        yEnd = this.baseDinoObj.saddleTransform.position.y + this.baseDinoObj.saddleOffset;

        // The player is dropped to world y 0 while the body is raised to the saddle; with the
        // copy's localPosition at zero it sits at the player's origin. Example: saddle top at 1.2
        // and saddleOffset 0.3 put the body at world y 1.5.
        this.transform.position = new Vector3(this.transform.position.x, 0, this.transform.position.z);
        this.body.transform.position = new Vector3(this.body.transform.position.x, yEnd, this.body.transform.position.z);
        this.baseDinoObj.transform.localPosition = Vector3.zero;

        this.AnimTransition(AnimationState.IDLE);
    }

    /// <summary>
    /// Equips a clothing set once body exists, replacing the descriptor held in the slot for its
    /// type.
    /// </summary>
    IEnumerator WearClothingRoutine(Clothing.ClothingComboDescriptor descriptor)
    {
        // Polls each frame until body is assigned; nothing else runs before that.
        while (this.body == null)
        {
            yield return null;
        }

        // The tutorial hook fires before the type is checked, so it also runs for a type the
        // switch below rejects.
        if (this.photonView.isMine && this.AiPhotonViewId() < 0 && MatchManager.isInTutorial)
        {
            TutorialManager.Current().PlayerPickedUpArmor();
        }

        Clothing.ClothingComboDescriptor previous = null;
        switch (descriptor.type)
        {
            case Clothing.Type.HEAD_ARMOR:
                previous = this.headDescriptor;
                this.headDescriptor = descriptor;
                break;
            case Clothing.Type.MASK:
                previous = this.faceDescriptor;
                this.faceDescriptor = descriptor;
                break;
            case Clothing.Type.BODY_ARMOR:
                previous = this.bodyDescriptor;
                this.bodyDescriptor = descriptor;
                break;
            case Clothing.Type.LEG_ARMOR:
                previous = this.legsDescriptor;
                this.legsDescriptor = descriptor;
                break;
            case Clothing.Type.SHOES:
                previous = this.feetDescriptor;
                this.feetDescriptor = descriptor;
                break;
            case Clothing.Type.BACKPACK:
                previous = this.backpackDescriptor;
                this.backpackDescriptor = descriptor;
                break;
            default:
                // A type without a slot ends the routine with no slot change, no drop and no
                // rigging.
                yield break;
        }

        if (previous != null)
        {
            // The replaced set goes to the master client as a pickup 0.5 units above the player,
            // identified by its worldCounterpartId.
            Arena.Current().photonView.RPC("DropClothingPickup", PhotonTargets.MasterClient, this.transform.position + Vector3.up * 0.5f, this.transform.rotation, previous.worldCounterpartId);
        }

        // firstPart is true only for the first part whose prefab has a Clothing component; parts
        // without one are skipped and leave the flag unchanged.
        bool firstPart = true;
        foreach (Clothing.ClothingDescriptor part in descriptor.clothingParts)
        {
            Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(part.id).GetComponent<Clothing>();
            if (clothing != null)
            {
                clothing.type = descriptor.type;
                this.body.RigClothing(clothing, firstPart, true);
                firstPart = false;
            }
        }

        if (this.photonView.isMine && this.AiPhotonViewId() < 0)
        {
            UIManager.Instance().DidGetClothing(descriptor);
        }

        // Capacities and stats are refreshed last, after the slot holds the new descriptor and its
        // parts are rigged.
        this.UpdateAmmoCapacities();
        this.UpdateConsumableCapacities();
        this.UpdateClothingStats();
    }

    /// <summary>
    /// Puts a weapon into its type's slot and, in some cases, into the player's hands;
    /// alreadyCarrying suppresses both the old weapon's drop and the reward handling.
    /// </summary>
    IEnumerator EquipWeaponRoutine(Weapon.WeaponDescriptor descriptor, bool alreadyCarrying)
    {
        while (this.body == null)
        {
            yield return null;
        }

        // firstWeapon is true only when the light, medium and heavy slots are all empty; a held
        // melee weapon does not count.
        bool firstWeapon = true;
        if (this.lightDescriptor != null || this.mediumDescriptor != null || this.heavyDescriptor != null)
        {
            firstWeapon = false;
        }

        Weapon newWeapon = Weapon.CreateFromDescriptor(descriptor);
        if (newWeapon != null)
        {
            // The old descriptor is read here, before the second switch overwrites the slot; a
            // type not listed leaves previous null.
            Weapon.WeaponDescriptor previous = null;
            switch (descriptor.type)
            {
                case Weapon.Type.MELEE:
                    previous = this.meleeDescriptor;
                    break;
                case Weapon.Type.LIGHT:
                    if (this.photonView.isMine && this.AiPhotonViewId() < 0 && MatchManager.isInTutorial)
                    {
                        TutorialManager.Current().PlayerPickedUpSMG();
                    }
                    previous = this.lightDescriptor;
                    break;
                case Weapon.Type.MEDIUM:
                    previous = this.mediumDescriptor;
                    break;
                case Weapon.Type.HEAVY:
                    previous = this.heavyDescriptor;
                    break;
            }

            // The old weapon of the same type is handed to the master client as a pickup, unless
            // alreadyCarrying.
            if (!alreadyCarrying && previous != null)
            {
                Arena.Current().photonView.RPC("DropGunPickup", PhotonTargets.MasterClient, this.transform.position + Vector3.up * 0.5f, this.transform.rotation, previous.worldCounterpartId);
            }

            // Rigged only when alreadyCarrying, when nothing is in hand, or when it matches the
            // in-hand weapon's type. Example: holding a LIGHT and picking up a HEAVY recycles the
            // new instance; the HEAVY is stored in its slot while the LIGHT stays in hand.
            if (alreadyCarrying || this.currentWeaponDescriptor == null || this.currentWeaponDescriptor.type == descriptor.type)
            {
                this.body.RigWeapon(newWeapon);
                newWeapon.ShowConsumableObject(this.CheckAmmo(newWeapon.type));
                this.weapon = newWeapon;
                // Only weapons flagged needsAnimatorRebind rebind the animator.
                if (this.weapon.needsAnimatorRebind && this.animator != null)
                {
                    this.animator.Rebind();
                }
                this.currentWeaponDescriptor = descriptor;
                this.fireEffect.SetGunDescriptor(descriptor);
            }
            else
            {
                newWeapon.Recycle();
            }

            // The slot is filled whether or not the new weapon was rigged.
            switch (descriptor.type)
            {
                case Weapon.Type.MELEE:
                    this.meleeDescriptor = descriptor;
                    break;
                case Weapon.Type.LIGHT:
                    this.lightDescriptor = descriptor;
                    break;
                case Weapon.Type.MEDIUM:
                    this.mediumDescriptor = descriptor;
                    break;
                case Weapon.Type.HEAVY:
                    this.heavyDescriptor = descriptor;
                    break;
            }

            if (this.photonView.isMine && this.AiPhotonViewId() < 0)
            {
                UIManager.Instance().DidGetWeapon(descriptor, alreadyCarrying, firstWeapon);
            }

            // The attack origin is reset to the body's attackTransform after every weapon that was
            // built, rigged or not.
            this.fireEffect.SetAttackOrigin(this.body.attackTransform);
            this.UpdateAmmoCapacities();

            // A reward weapon sets receivedBonusGun; the StartBonusDescriptor key is removed from
            // PlayerPrefs only once hasSpawned is true.
            if (!alreadyCarrying && descriptor.isReward)
            {
                this.receivedBonusGun = true;
                if (this.hasSpawned)
                {
                    PlayerPrefs.DeleteKey("StartBonusDescriptor");
                }
            }
        }

        // Runs even when no weapon could be created.
        this.ConfigureAimVisual();
    }
}
