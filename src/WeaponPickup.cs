/*
 * Networked world pickup that carries a weapon descriptor and shows it as a model. Only the master
 * client creates pickups. It takes them from the pool and broadcasts a SetUp RPC with the
 * descriptor JSON. On every client, SetUp stores the descriptor, stamps it with the view id and
 * registers the pickup with the current Arena. It builds the model only when AR mode is already
 * on. Picking up goes through the PickUp RPC on the master client, which equips the picker over
 * the network and hides the pickup. The owner replays SetUp to late joiners, and an unset pickup
 * can be filled with a random weapon plus nearby ammo.
 */
using Photon;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class WeaponPickup : WorldPickup
{
    /// <summary>
    /// Holds the spawned weapon model. SetUpVisual resets it and then shifts it so the model's
    /// bounds rest on the pickup origin.
    /// </summary>
    [SerializeField]
    private Transform gunParent;
    [SerializeField]
    private Transform visiblityTransform;

    /// <summary>
    /// Assigned only by SetUp from the received JSON and null before that, which is why GetGunType
    /// and SetUpVisual check for null.
    /// </summary>
    [HideInInspector]
    public Weapon.WeaponDescriptor gunDescriptor;

    /// <summary>
    /// Kept so that OnPhotonPlayerConnected can replay the same flag to a joining player, so the
    /// Arena registers the pickup the same way there.
    /// </summary>
    private bool isDefaultGun;
    
    // Staticgeneration methods =================================================
    public static WeaponPickup CreateDefault()
    {
        // Non-master clients get null and learn of the pickup only through the SetUp RPC.
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        // The pool can return null, and then no RPC is sent and null is returned.
        WeaponPickup defaultPickup = PickupPool.Instance.NewWeaponPickup();
        if (defaultPickup != null)
        {
            // Passing true registers the pickup with the Arena as the default gun on every client.
            defaultPickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(Weapon.defaultDescriptor), true);
            // The hidden flag is set here only, after the RPC has gone out.
            defaultPickup.isHidden = true;
        }
        return defaultPickup;
    }

    public static WeaponPickup CreateFromDescriptor(Weapon.WeaponDescriptor descriptor)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        WeaponPickup pickup = PickupPool.Instance.NewWeaponPickup();
        if (pickup != null)
        {
            pickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(descriptor), false);
            pickup.isHidden = false;
        }
        return pickup;
    }

    /// <summary>
    /// COUNT is passed unchanged to GetWeaponDescriptor as the default rarity.
    /// </summary>
    public static WeaponPickup CreateRandom(Rarity ofRarity = Rarity.COUNT)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        string descriptorJson = PrefabFactory.Instance.GetWeaponDescriptor(ofRarity);
        WeaponPickup pickup   = PickupPool.Instance.NewWeaponPickup();
        
        // If the factory returns no JSON, the pooled pickup is still returned, but SetUp is never
        // sent for it.
        if (pickup != null && !string.IsNullOrEmpty(descriptorJson))
        {
            pickup.photonView.RPC("SetUp", PhotonTargets.All, descriptorJson, false);
            pickup.isHidden = false;
        }
        
        return pickup;
    }

    public static WeaponPickup CreateRandom(Rarity ofRarity, Weapon.Type ofType)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        string descriptorJson = PrefabFactory.Instance.GetWeaponDescriptor(ofRarity, ofType);
        WeaponPickup pickup   = PickupPool.Instance.NewWeaponPickup();
        
        if (pickup != null && !string.IsNullOrEmpty(descriptorJson))
        {
            pickup.photonView.RPC("SetUp", PhotonTargets.All, descriptorJson, false);
            pickup.isHidden = false;
        }
        
        return pickup;
    }

    public static WeaponPickup CreateRandomForArMode(Rarity ofRarity)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        // MELEE gets weight 0.15 against 1.0 for each firearm class, so it is the least weighted
        // type.
        Weapon.Type gunType = Util.WeightedChoice(
            new float[]{ 0.15f, 1.0f, 1.0f, 1.0f },
            new Weapon.Type[]{ Weapon.Type.MELEE, Weapon.Type.LIGHT, Weapon.Type.MEDIUM, Weapon.Type.HEAVY }
        );

        // COUNT means no rarity was chosen, so one of the three lower rarities is picked with
        // equal weights.
        if (ofRarity == Rarity.COUNT)
        {
            ofRarity = Util.WeightedChoice(
                new float[] { 1.0f, 1.0f, 1.0f },
                new Rarity[] { Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE }
            );
        }

        // A melee weapon is always RARE, whatever rarity was requested. For example, COMMON with a
        // drawn MELEE becomes RARE.
        if (gunType == Weapon.Type.MELEE)
        {
            ofRarity = Rarity.RARE;
        }

        return CreateRandom(ofRarity, gunType);
    }

    public static WeaponPickup CreateLight()
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        // Builds a temporary Weapon from a random light prefab. Generate fills in its descriptor,
        // which is serialized for SetUp.
        string lightId = PrefabFactory.Instance.RandomLightPrefabId();
        Weapon weapon  = PrefabFactory.Instance.CreateWeaponPrefab(lightId).GetComponent<Weapon>();
        weapon.Generate();

        WeaponPickup pickup = PickupPool.Instance.NewWeaponPickup();
        if (pickup != null)
        {
            pickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(weapon.descriptor), false);
            pickup.isHidden = false;
        }
        // The temporary weapon is recycled even when the pool gave no pickup.
        weapon.Recycle();

        return pickup;
    }

    // Overrides & Networking ===================================================
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        // Only the owning client answers a join, so the new player gets one SetUp.
        if (photonView.isMine)
        {
            if (isSetUp)
            {
                // Sent to the joining player alone, because the others already hold this
                // descriptor.
                photonView.RPC("SetUp", newPlayer, JsonUtility.ToJson(gunDescriptor), isDefaultGun);
            }
            else if (ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin)
            {
                // Do the same thing we do when creating a gun wot doesn't exist.
                string descriptorJson = PrefabFactory.Instance.GetWeaponDescriptor(
                    Util.WeightedChoice(
                        new float[] { 4.0f, 2.0f, 1.0f },
                        new Rarity[] { Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE }
                    )
                );

                // An empty result sends no SetUp, so the pickup stays unset.
                if (!string.IsNullOrEmpty(descriptorJson))
                {
                    photonView.RPC("SetUp", PhotonTargets.All, descriptorJson, false);
                }

                // Next, let's see if we should spawn in some ammo
                Weapon.Type weaponType = Weapon.Type.MELEE;
                // Parses the JSON again only to learn the weapon type. If it fails, the type stays
                // MELEE, which blocks the ammo spawn below.
                Weapon.WeaponDescriptor descriptor = JsonUtility.FromJson<Weapon.WeaponDescriptor>(descriptorJson);

                if (descriptor != null)
                {
                    weaponType = descriptor.type;
                }

                // Ammo spawns only for a visible, non-melee pickup when the server setting allows
                // it.
                if (!isHidden && ServerSideSettings.CurrentSettings().ammoRecovery && weaponType != Weapon.Type.MELEE)
                {
                    bool clearArea = true;
                    // Checks a 1.5 unit sphere on the Pickups layer, trigger colliders included.
                    // Any AmmoPickup found there cancels the spawn, so repeated recovery does not
                    // stack ammo.
                    Collider[] pickupColliders = Physics.OverlapSphere(transform.position, 1.5f, 1 << LayerMask.NameToLayer("Pickups"), QueryTriggerInteraction.Collide);
                    foreach (Collider collider in pickupColliders)
                    {
                        AmmoPickup p = collider.GetComponentInParent<AmmoPickup>();
                        if (p != null)
                        {
                            clearArea = false;
                            break;
                        }
                    }

                    if (clearArea)
                    {
                        // Picks 0, 1 or 2 extra ammo pickups with weights 1:4:1, so one is the
                        // most weighted outcome.
                        int extraAmmoPickups = Util.WeightedChoice(new float[] { 1.0f, 4.0f, 1.0f }, new int[] { 0, 1, 2 });
                        for (int i = 0; i < extraAmmoPickups; i++)
                        {
                            // A random yaw and a distance of 0.7 to 1.5 units place the candidate
                            // point in a ring around the pickup.
                            Vector3 position = transform.position + Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0) * Vector3.forward * (Random.Range(0.7f, 1.5f));
                            NavMeshHit navHit;
                            // NavMesh.Raycast returns true when the path from the pickup is
                            // blocked. That candidate is skipped and not retried, so fewer pickups
                            // may spawn than were chosen.
                            if (NavMesh.Raycast(transform.position, position, out navHit, NavMesh.AllAreas))
                            {
                                continue;
                            }

                            AmmoPickup pickup = AmmoPickup.Create(weaponType, less: false);
                            // Dropped 0.25 units above the sampled point with a random yaw.
                            pickup.Drop(position + (Vector3.up * 0.25f), Quaternion.Euler(Vector3.up * Random.Range(0.0f, 360.0f)), false);
                        }
                    }
                }
            }
        }
    }

    protected override void SetUpVisual()
    {
        // Runs at most once, after SetUp has supplied a descriptor.
        if (!hasVisual && gunDescriptor != null)
        {
            Weapon weapon = Weapon.CreateFromDescriptor(gunDescriptor);
            if (weapon != null)
            {  
                // Recycles weapons left under this pooled pickup from an earlier use before the
                // new one is attached.
                foreach (Weapon oldWeapons in GetComponentsInChildren<Weapon>())
                {
                    oldWeapons.Recycle();
                }

                // Move the gun parent to queue the actual pickup
                Quaternion storedRotation = transform.rotation;
                // The rotation is zeroed so the world-space renderer bounds line up with the
                // pickup's own axes. It is restored after the offset is computed.
                transform.rotation = Quaternion.identity;

                // Resetting the local position keeps an offset from an earlier setup from adding
                // to the new one.
                gunParent.localPosition = Vector3.zero;

                weapon.transform.SetParent(gunParent);
                weapon.transform.localScale = Vector3.one;
                weapon.transform.localRotation = Quaternion.identity;
                weapon.transform.localPosition = Vector3.zero;

                weapon.HideClothingParts();

                // Bounds production
                Bounds bounds = new Bounds();
                {
                    bool first = true;
                    // The bounds start from the first renderer, because a default Bounds at the
                    // origin would pull the origin into the encapsulated box.
                    foreach (MeshRenderer renderer in gunParent.GetComponentsInChildren<MeshRenderer>())
                    {
                        if (first)
                        {
                            bounds = renderer.bounds;
                            first  = false;
                        }
                        else
                        {
                            bounds.Encapsulate(renderer.bounds);
                        }

                        // Each renderer's material is swapped for the factory's item version of
                        // it.
                        renderer.sharedMaterial = PrefabFactory.Instance.ItemMaterial(renderer.sharedMaterial);
                    }
                }

                // Back to reality
                Vector3 distanceToCenter = (transform.position - (bounds.center - Vector3.up * bounds.extents.y));
                gunParent.position = gunParent.position + distanceToCenter;
                transform.rotation = storedRotation;
                // Gives names such as "LIGHT (baseId)".
                name = string.Format("{0} ({1})", gunDescriptor.type.ToString(), gunDescriptor.baseId);
            }
            
            // Called even when the weapon could not be created.
            MaximizeBoundsForAR();

            // Idle mode
            {
                foreach (LaserPointer pointer in GetComponentsInChildren<LaserPointer>())
                {
                    pointer.Hide();
                }

                foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
                {
                    p.Stop();
                }

                DisableShadows();

                // A pickup flagged hidden before its visual existed is hidden now.
                if (isHidden)
                {
                    Hide();
                }
            }

            // Set even when weapon creation failed, so this method does not run again.
            hasVisual = true;

            // Nuke the visibility transforms -- they're not useful on the client, and they cause major jank with player & enemy ragdolling.
            foreach (PickupVisibility visibilityObj in GetComponentsInChildren<PickupVisibility>())
            {
                Destroy(visibilityObj.gameObject);
            }
        }
    }

    [PunRPC]
    public void SetUp(string descriptorJson, bool isDefaultGun)
    {
        this.isDefaultGun     = isDefaultGun;

        // If parsing fails, the previous descriptor is kept, but the pickup still registers and
        // counts as set up.
        Weapon.WeaponDescriptor deserializedDescriptor = JsonUtility.FromJson<Weapon.WeaponDescriptor>(descriptorJson);
        if (deserializedDescriptor != null)
        {
            gunDescriptor                  = deserializedDescriptor;
            // Stamps the view id into the descriptor so it refers back to this world object.
            gunDescriptor.worldCounterpartId = photonView.viewID;
            MaximizeBoundsForAR();
        }

        if (isDefaultGun)
        {
            Arena.Current().RegisterDefaultGunPickup(this);
        }
        else
        {
            Arena.Current().RegisterGunPickup(this);
        }
        // Once set, RecoverSetup does nothing and joins replay the stored descriptor.
        isSetUp        = true;

        // AR stuff
        
        // Disable shadows temporarily
        DisableShadows();    

        // If we're already in AR mode, then setup can do its thing.
        if (ArMatchManager.inArMode)
        {
            // Outside AR mode the visual is not built here, and SetUpVisual must run later.
            SetUpVisual();
        }
    }

    [PunRPC]
    void PickUp(int pickerId)
    {
        // Only the master client decides pickups. Other clients ignore the RPC.
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // A hidden pickup is refused unless its crateId is something other than -1.
        if (isHidden && crateId == -1)
        {
            return;
        }

        // Find player.
        PhotonView pickupViewer = PhotonView.Find(pickerId);
        NetworkedPlayer player;
        // Turns the picker's view id into a player. An unknown id makes the request do nothing.
        if (pickupViewer != null && NetworkedPlayer.TryGetFromPhotonView(pickupViewer, out player) && player != null)
        {
            string gunDescriptorJson = JsonUtility.ToJson(gunDescriptor);
            if(!string.IsNullOrEmpty(gunDescriptorJson))
            {
                // Equips every client's copy of the picker, then hides this pickup and releases it
                // from its crate.
                player.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, gunDescriptorJson, false);
                isHidden = true;

                Uncrate(); 
            }
        }
    }

    /// <summary>
    /// Repeats the PickUp checks after a delay. Unlike PickUp, it refuses every hidden pickup and
    /// does not call Uncrate.
    /// </summary>
    IEnumerator WaitThenPickUp(int pickerId)
    {
        // Wait half a second.
        yield return Util.WaitForSeconds(0.5f, 0.1f);

        if (!PhotonNetwork.isMasterClient)
        {
            yield break;
        }

        if (isHidden)
        {
            yield break;
        }

        // Find player.
        PhotonView pickupViewer = PhotonView.Find(pickerId);
        NetworkedPlayer player;
        if (pickupViewer != null && NetworkedPlayer.TryGetFromPhotonView(pickupViewer, out player) && player != null)
        {
            string gunDescriptorJson = JsonUtility.ToJson(gunDescriptor);
            if (!string.IsNullOrEmpty(gunDescriptorJson))
            {
                player.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, gunDescriptorJson, false);
                isHidden = true;
            }
        }
    }

    public Weapon.Type GetGunType()
    {
        if (gunDescriptor != null)
        {
            return gunDescriptor.type;
        }

        // Falls back to MELEE before any descriptor has arrived.
        return Weapon.Type.MELEE;
    }

    public override void RegisterWithPlayer(NetworkedPlayer player)
    {
        // Only the local player keeps pickups for weapon comparison. Calls for other players are
        // ignored.
        if (player != null && player == NetworkedPlayer.myPlayer)
        {
            player.RegisterWeaponForComparison(this);
        }
    }

    public override void DeregisterWithPlayer(NetworkedPlayer player)
    {
        if (player != null && player == NetworkedPlayer.myPlayer)
        {
            player.DeregisterWeaponForComparison(this);
        }
    }

    public override void RecoverSetup()
    {
        // Pick a random weapon (weighting toward lower rarities).
        if (photonView.isMine && !isSetUp)
        {
            // A temporary weapon of a rarity weighted 4:2:1 toward COMMON supplies the descriptor.
            Weapon weapon = PrefabFactory.Instance.CreateWeaponPrefab(
                Util.WeightedChoice(
                    new float[] { 4.0f, 2.0f, 1.0f },
                    new Rarity[] { Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE }
                )
            ).GetComponent<Weapon>();
            weapon.Generate();

            photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(weapon.descriptor), false);

            Drop(scenePosition, sceneOrientation, false); // Non-crate spawned guns are automatically moved where you put them! Drop it back where we found it.

            // Next, let's see if we should spawn in some ammo
            if (!isHidden && ServerSideSettings.CurrentSettings().ammoRecovery && weapon.type != Weapon.Type.MELEE)
            {
                bool clearArea = true;
                Collider[] pickupColliders = Physics.OverlapSphere(transform.position, 1.5f, 1 << LayerMask.NameToLayer("Pickups"), QueryTriggerInteraction.Collide);
                foreach (Collider collider in pickupColliders)
                {
                    AmmoPickup p = collider.GetComponentInParent<AmmoPickup>();
                    if (p != null)
                    {
                        clearArea = false;
                        break;
                    }
                }

                if (clearArea)
                {
                    int extraAmmoPickups = Util.WeightedChoice(new float[] { 1.0f, 4.0f, 1.0f }, new int[] { 0, 1, 2 });
                    for (int i = 0; i < extraAmmoPickups; i++)
                    {
                        Vector3 position = transform.position + Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0) * Vector3.forward * (Random.Range(0.7f, 1.5f));
                        NavMeshHit navHit;
                        if (NavMesh.Raycast(transform.position, position, out navHit, NavMesh.AllAreas))
                        {
                            continue;
                        }

                        AmmoPickup pickup = AmmoPickup.Create(weapon.type, less: false);
                        pickup.Drop(position + (Vector3.up * 0.25f), Quaternion.Euler(Vector3.up * Random.Range(0.0f, 360.0f)), false);
                    }
                }
            }

            // Recycled last, because the ammo spawn above still reads weapon.type.
            weapon.Recycle();
        }
    }
}
