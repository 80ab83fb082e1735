using System.Collections.Generic;
using System.Linq;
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
    [SerializeField] private Transform[] spawnPoints = new Transform[0];

    private int nextSpawnPoint;
    // The bonus guns players brought, by their view id.
    private readonly Dictionary<int, string> bonusGuns = new Dictionary<int, string>();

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

    /// <summary>The spawn points in turn (the arena itself without any).</summary>
    public Transform GetNextSpawnPoint()
    {
        if (spawnPoints.Length == 0)
            return transform;
        return spawnPoints[nextSpawnPoint++ % spawnPoints.Length];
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
        bonusGuns[playerViewId] = descriptorJson;
        GrantBonusGun(playerViewId, false);
    }

    /// <summary>
    /// Master: the player equips the bonus gun it brought, as a reward; once (its view id is then in
    /// roundTwoProcessIds), unless resend.
    /// </summary>
    public void GrantBonusGun(int playerViewId, bool resend)
    {
        string json;
        PhotonView view = PhotonView.Find(playerViewId);
        if (view == null || !bonusGuns.TryGetValue(playerViewId, out json) || (!resend && roundTwoProcessIds.Contains(playerViewId)))
            return;
        if (!roundTwoProcessIds.Contains(playerViewId))
            roundTwoProcessIds = roundTwoProcessIds.Concat(new[] { playerViewId }).ToArray();
        Weapon.WeaponDescriptor descriptor = JsonUtility.FromJson<Weapon.WeaponDescriptor>(json);
        descriptor.isReward = true;
        view.RPC("EquipGunWithDescriptor", PhotonTargets.All, JsonUtility.ToJson(descriptor), false);
    }

    /// <summary>Master: the crate the player's things go into when it dies, out of sight until then.</summary>
    [PunRPC]
    protected void MakeCrate(int playerViewId)
    {
        PhotonView view = PhotonView.Find(playerViewId);
        if (view == null)
            return;
        CratePickup crate = PrefabFactory.Instance.CreateCrate(Vector3.down * 1000f, Quaternion.identity);
        crate.SetMasterOwnerInfo(view.owner);
        view.RPC("RegisterCrate", PhotonTargets.AllBuffered, crate.photonView.viewID);
    }

    /// <summary>
    /// Master: what the player leaves whatever it holds when it dies (a health pack, some ammo of each
    /// type), out of sight until then.
    /// </summary>
    [PunRPC]
    protected void MakeDrops(int playerViewId)
    {
        PhotonView view = PhotonView.Find(playerViewId);
        if (view == null)
            return;
        GameObject health = PhotonNetwork.Instantiate("HealthPickup", Vector3.down * 1000f, Quaternion.identity, 0);
        view.RPC("RegisterDrops", PhotonTargets.AllBuffered, health.GetComponent<PhotonView>().viewID, AmmoPickup.Create(Weapon.Type.LIGHT, true).photonView.viewID,
            AmmoPickup.Create(Weapon.Type.MEDIUM, true).photonView.viewID, AmmoPickup.Create(Weapon.Type.HEAVY, true).photonView.viewID);
    }

    [PunRPC]
    protected void DropCratePickup(Vector3 position, Quaternion rotation, int crateViewId)
    {
        DropPickup(crateViewId, position, rotation);
    }

    [PunRPC]
    protected void DropHealthPickup(Vector3 position, Quaternion rotation, int pickupViewId)
    {
        DropPickup(pickupViewId, position, rotation);
    }

    [PunRPC]
    protected void DropAmmoPickup(Vector3 position, Quaternion rotation, int pickupViewId)
    {
        DropPickup(pickupViewId, position, rotation);
    }

    [PunRPC]
    protected void DropClothingPickup(Vector3 position, Quaternion rotation, int pickupViewId)
    {
        DropPickup(pickupViewId, position, rotation);
    }

    [PunRPC]
    protected void DropGunPickup(Vector3 position, Quaternion rotation, int pickupViewId)
    {
        DropPickup(pickupViewId, position, rotation);
    }

    /// <summary>The pickup of that view is shown where a player left it (a crate with what it holds).</summary>
    private static void DropPickup(int viewId, Vector3 position, Quaternion rotation)
    {
        PhotonView view = PhotonView.Find(viewId);
        WorldPickup pickup = view != null ? view.GetComponent<WorldPickup>() : null;
        if (pickup != null)
            pickup.Drop(position, rotation, false);
    }

    /// <summary>Master: the world dino is ridden, so hidden.</summary>
    [PunRPC]
    protected void MountDino(int playerViewId, int dinoViewId)
    {
        PhotonView view = PhotonView.Find(dinoViewId);
        if (view != null)
            view.GetComponent<WorldDinosaur>().isHidden = true;
    }

    /// <summary>Master: the world dino is back where its rider left it, with the health it kept; a dead one stays hidden.</summary>
    [PunRPC]
    protected void DismountDino(Vector3 position, Quaternion rotation, int dinoViewId, float health)
    {
        PhotonView view = PhotonView.Find(dinoViewId);
        if (view == null)
            return;
        WorldDinosaur dino = view.GetComponent<WorldDinosaur>();
        dino.ForcePlacement(position, rotation);
        dino.currentHealth = health;
        dino.isHidden = health <= 0f;
    }
}
