/*
 * A networked world pickup carrying a clothing combo descriptor that is kept in sync through
 * Photon RPCs. On the master client, CreateRandom picks a rarity and armor type, resolves a
 * descriptor string and sends it to all clients via the SetUp RPC. SetUp parses the JSON, stamps
 * this pickup's view id into it, registers with the arena and, in AR mode, builds the visual. The
 * owner resends or regenerates setup for late joiners and in RecoverSetup, and PickUp runs on the
 * master to make the picking player equip the descriptor.
 */
using System;
using UnityEngine;

public class ClothingPickup : WorldPickup
{
    [SerializeField]
    private Transform clothingParent;

    [SerializeField]
    private Transform visiblityTransform;

    /// <summary>
    /// Rarity.COUNT and Clothing.Type.COUNT mean no preference, so a random value is kept. Returns
    /// null on non-master clients, and returns the pooled pickup without setup if no descriptor
    /// string was found.
    /// </summary>
    public static ClothingPickup CreateRandom(Rarity ofRarity = Rarity.COUNT, Clothing.Type ofType = Clothing.Type.COUNT)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        // Weights 2, 1.5 and 1 favor common over uncommon over rare; the roll happens even when a
        // rarity is forced.
        Rarity rarity = Util.WeightedChoice<Rarity>(new float[] {2f, 1.5f, 1f}, new Rarity[] {Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE});
        if (ofRarity != Rarity.COUNT)
        {
            rarity = ofRarity;
        }

        Clothing.Type type = Clothing.RandomArmorType(true);
        if (ofType != Clothing.Type.COUNT)
        {
            type = ofType;
        }

        // The random prefab id becomes a descriptor string, which SetUp later parses as JSON.
        string clothing = PrefabFactory.Instance.GetClothingDescriptor(
            PrefabFactory.Instance.RandomArmorPrefabId(
                rarity, type, true, true));

        ClothingPickup result = PickupPool.Instance.NewClothingPickup();
        if (result != null && !string.IsNullOrEmpty(clothing))
        {
            // SetUp goes to every client so all copies hold the same descriptor; the pickup is
            // unhidden only when setup was sent.
            result.photonView.RPC("SetUp", PhotonTargets.All, clothing);
            result.isHidden = false;
        }

        return result;
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        // Only the owner answers. A pickup that is already set up sends its descriptor to the new
        // player alone, while an unset one, if the server settings allow, generates a random item
        // and broadcasts it to everyone.
        if (photonView.isMine)
        {
            if (isSetUp)
            {
                photonView.RPC("SetUp", newPlayer, JsonUtility.ToJson(descriptor));
            }
            else if (ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin)
            {
                Rarity rarity = Util.WeightedChoice<Rarity>(new float[] {2f, 1.5f, 1f}, new Rarity[] {Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE});
                Clothing.Type type = Clothing.RandomArmorType(true);
                Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(
                    PrefabFactory.Instance.RandomArmorPrefabId(
                        rarity, type, true, false)).GetComponent<Clothing>();
                clothing.Generate();

                // Broadcast to all, since no client holds a descriptor for this pickup yet.
                photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(clothing.comboDescriptor));
                clothing.Recycle();
            }
        }
    }

    protected override void SetUpVisual()
    {
        // The hasVisual guard means the world model is built once, and only after a descriptor has
        // arrived.
        if (!hasVisual && descriptor != null)
        {
            // Measuring at identity rotation keeps the bounds aligned with the model; the stored
            // rotation is restored after the offset.
            Quaternion storedRotation = transform.rotation;
            transform.rotation = Quaternion.identity;
            clothingParent.localPosition = Vector3.zero;
            GameObject clothingVisual = Clothing.CreateWorldModelFromDescriptor(descriptor);
            if (clothingVisual != null)
            {
                clothingVisual.transform.SetParent(clothingParent);
                clothingVisual.transform.localScale = Vector3.one;
                clothingVisual.transform.localRotation = Quaternion.identity;
                clothingVisual.transform.localPosition = Vector3.zero;
            }

            Bounds compoundBounds = new Bounds();
            bool first = true;
            // Bounds are merged with the first renderer as the seed, and each material is swapped
            // for the factory's item material along the way.
            foreach (MeshRenderer r in clothingParent.GetComponentsInChildren<MeshRenderer>())
            {
                if (first)
                {
                    compoundBounds = r.bounds;
                    first = false;
                }
                else
                {
                    compoundBounds.Encapsulate(r.bounds);
                }

                r.sharedMaterial = PrefabFactory.Instance.ItemMaterial(r.sharedMaterial);
            }

            // The target is the bottom center of the bounds, so the model rests on the pickup's
            // origin: a center of (0,2,0) with half-height 0.5 gives a bottom at (0,1.5,0), and
            // for a pickup at the origin an offset of (0,-1.5,0).
            Vector3 positionOffset = transform.position - (compoundBounds.center - (Vector3.up * compoundBounds.extents.y));
            clothingParent.position = clothingParent.position + positionOffset;

            transform.rotation = storedRotation;

            name = string.Format("{0}", descriptor.type.ToString());

            DisableShadows();
            MaximizeBoundsForAR();
            if (isHidden)
            {
                Hide();
            }

            hasVisual = true;

            // Once the visual exists, any PickupVisibility children are destroyed.
            PickupVisibility[] visibleHighlights = GetComponentsInChildren<PickupVisibility>();
            foreach (PickupVisibility vis in visibleHighlights)
            {
                Destroy(vis.gameObject);
            }
        }
    }

    [SerializeField]
    public Clothing.ClothingComboDescriptor descriptor;

    [PunRPC]
    public void SetUp(string descriptorJson)
    {
        Clothing.ClothingComboDescriptor newDescriptor = JsonUtility.FromJson<Clothing.ClothingComboDescriptor>(descriptorJson);
        if (newDescriptor != null)
        {
            descriptor = newDescriptor;
            // Each client stamps its own photon view id as the world counterpart of the
            // descriptor.
            descriptor.worldCounterpartId = photonView.viewID;

            // Shore up any Clothing components to make sure recovery doesn't prevent it from returning to the pool.
            Clothing[] clothing = GetComponentsInChildren<Clothing>();
            foreach (Clothing c in clothing)
            {
                c.Recycle();
            }
        }
        if (isHidden)
        {
            Hide();
        }
        // Registration and isSetUp happen even when the JSON fails to parse, in which case the
        // previous descriptor is kept.
        Arena.Current().RegisterClothingPickup(this);
        isSetUp = true;

        DisableShadows();
        MaximizeBoundsForAR();

        // Outside AR mode, SetUp does not build the visual.
        if (ArMatchManager.inArMode)
        {
            SetUpVisual();
        }
    }

    [PunRPC]
    private void PickUp(int pickerId)
    {
        // Only the master client resolves pickups, so each request is decided in one place.
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // A hidden pickup that isn't tied to a crate (crateId -1) has already been taken.
        if (isHidden && crateId == -1)
        {
            return;
        }

        PhotonView photonView = PhotonView.Find(pickerId);
        NetworkedPlayer player;
        if (photonView != null && NetworkedPlayer.TryGetFromPhotonView(photonView, out player) && player != null)
        {
            string clothingJson = JsonUtility.ToJson(descriptor);
            if (!string.IsNullOrEmpty(clothingJson))
            {
                // The equip RPC goes to all clients; the pickup is hidden right after, so a second
                // request stops at the hidden check above.
                player.photonView.RPC("EquipClothingWithDescriptor", PhotonTargets.All, clothingJson);
                isHidden = true;

                Uncrate();
            }
        }
    }

    public Clothing.Type GetClothingType()
    {
        if (descriptor != null)
        {
            return descriptor.type;
        }

        // Without a descriptor, SHIRT is returned as the fallback type.
        return Clothing.Type.SHIRT;
    }

    public override void RegisterWithPlayer(NetworkedPlayer player)
    {
        // Comparison tracking happens only for the local player.
        if (player != null && player == NetworkedPlayer.myPlayer)
        {
            player.RegisterClothingForComparison(this);
        }
    }

    public override void DeregisterWithPlayer(NetworkedPlayer player)
    {
        if (player != null && player == NetworkedPlayer.myPlayer)
        {
            player.DeregisterClothingForComparison(this);
        }
    }

    public override void RecoverSetup()
    {
        // Owner-only repair for a pickup that never received SetUp: it generates a random item the
        // same way the join path does, broadcasts it, and drops the pickup at its scene position
        // and orientation.
        if (photonView.isMine && !isSetUp)
        {
            Rarity rarity = Util.WeightedChoice<Rarity>(new float[] {2f, 1.5f, 1f}, new Rarity[] {Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE});
            Clothing.Type type = Clothing.RandomArmorType(true);
            Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(
                PrefabFactory.Instance.RandomArmorPrefabId(
                    rarity, type, true, false)).GetComponent<Clothing>();
            clothing.Generate();

            photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(clothing.comboDescriptor));
            Drop(scenePosition, sceneOrientation, false);
            clothing.Recycle();
        }
    }
}
