using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map of a match: its spawn points and wander loop, the pickups on it, and the drops, crates
/// and mounts the master client runs for the players.
/// </summary>
public class Arena : Photon.PunBehaviour
{
    public int[] roundTwoProcessIds = new int[0];
    public int[] roundTwoAIShootesrIds = new int[0];

    [SerializeField] private AIWanderLoop wanderLoop;

    private readonly List<AmmoPickup> ammoPickups = new List<AmmoPickup>();
    private readonly List<WeaponPickup> gunPickups = new List<WeaponPickup>();
    private readonly List<WeaponPickup> defaultGunPickups = new List<WeaponPickup>();
    private readonly List<ClothingPickup> clothingPickups = new List<ClothingPickup>();

    private static Arena arena;

    public static Arena Current()
    {
        return arena;
    }

    void Awake()
    {
        arena = this;
    }

    public static bool TryGetAmmoPickupFromCollider(Collider collider, out AmmoPickup pickup)
    {
        return ColliderDictionaryManager.Instance.TryGet(collider, out pickup);
    }

    public static bool TryGetIWorldPickupFromCollider(Collider collider, out IWorldPickup pickup)
    {
        return ColliderDictionaryManager.Instance.TryGet(collider, out pickup);
    }

    public AIWanderLoop AiWanderLoop()
    {
        return wanderLoop;
    }

    public Transform GetNextSpawnPoint()
    {
        // TODO [11] the spawn points in turn
        return transform;
    }

    public void RegisterAmmoPickup(AmmoPickup pickup)
    {
        if (!ammoPickups.Contains(pickup)) ammoPickups.Add(pickup);
    }

    public void RegisterGunPickup(WeaponPickup pickup)
    {
        if (!gunPickups.Contains(pickup)) gunPickups.Add(pickup);
    }

    public void RegisterDefaultGunPickup(WeaponPickup pickup)
    {
        if (!defaultGunPickups.Contains(pickup)) defaultGunPickups.Add(pickup);
    }

    public void RegisterClothingPickup(ClothingPickup pickup)
    {
        if (!clothingPickups.Contains(pickup)) clothingPickups.Add(pickup);
    }

    [PunRPC]
    protected void GiveBonusGun(string descriptorJson, int playerViewId)
    {
        // TODO [11] master: the player's bonus gun
    }

    [PunRPC]
    protected void MakeCrate(int playerViewId)
    {
        // TODO [11] master: a crate for the player, RegisterCrate on it
    }

    [PunRPC]
    protected void MakeDrops(int playerViewId)
    {
        // TODO [13] master: the player's drop pickups, RegisterDrops on it
    }

    [PunRPC]
    protected void DropCratePickup(Vector3 position, Quaternion rotation, int crateViewId)
    {
        // TODO [13]
    }

    [PunRPC]
    protected void DropHealthPickup(Vector3 position, Quaternion rotation, int pickupViewId)
    {
        // TODO [13]
    }

    [PunRPC]
    protected void DropAmmoPickup(Vector3 position, Quaternion rotation, int pickupViewId)
    {
        // TODO [13]
    }

    [PunRPC]
    protected void DropClothingPickup(Vector3 position, Quaternion rotation, int pickupViewId)
    {
        // TODO [13]
    }

    [PunRPC]
    protected void DropGunPickup(Vector3 position, Quaternion rotation, int pickupViewId)
    {
        // TODO [13]
    }

    [PunRPC]
    protected void MountDino(int playerViewId, int dinoViewId)
    {
        // TODO [12] master: the world dino is ridden (hide it)
    }

    [PunRPC]
    protected void DismountDino(Vector3 position, Quaternion rotation, int dinoViewId, float health)
    {
        // TODO [12] master: the world dino back at the pose with that health
    }
}
