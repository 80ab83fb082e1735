using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The crate a dead player leaves: holds that player's pickups and which ammo types it gives.
/// </summary>
public class CratePickup : WorldPickup
{
    public List<WorldPickup> contents = new List<WorldPickup>();
    public bool lightAmmo;
    public bool mediumAmmo;
    public bool heavyAmmo;

    private PhotonPlayer masterOwner;

    public void SetMasterOwnerInfo(PhotonPlayer owner)
    {
        masterOwner = owner;
    }

    /// <summary>What it holds lies with it.</summary>
    public override void Drop(Vector3 position, Quaternion rotation, bool fromCrate)
    {
        base.Drop(position, rotation, fromCrate);
        foreach (WorldPickup pickup in contents.ToArray())
            Hold(pickup);
    }

    [PunRPC]
    protected void AddPickup(int pickupViewId)
    {
        PhotonView view = PhotonView.Find(pickupViewId);
        WorldPickup pickup = view != null ? view.GetComponent<WorldPickup>() : null;
        if (pickup == null || contents.Contains(pickup))
            return;
        contents.Add(pickup);
        Hold(pickup);
    }

    private void Hold(WorldPickup pickup)
    {
        if (pickup is AmmoPickup)
            ((AmmoPickup)pickup).Crate(photonView.viewID, transform.position);
        else
            pickup.PutInCrate(photonView.viewID, transform.position);
    }

    [PunRPC]
    protected void SetAmmo(bool light, bool medium, bool heavy)
    {
        lightAmmo = light;
        mediumAmmo = medium;
        heavyAmmo = heavy;
    }

    /// <summary>Master: the player gets a pickup's worth of the ammo of that type the crate holds, once.</summary>
    [PunRPC]
    protected void RequestAmmo(int playerViewId, int type)
    {
        PhotonView view = PhotonView.Find(playerViewId);
        NetworkedPlayer player;
        bool[] ammo = { false, lightAmmo, mediumAmmo, heavyAmmo };
        if (!PhotonNetwork.isMasterClient || view == null || !NetworkedPlayer.TryGetFromPhotonView(view, out player) || !ammo[type])
            return;
        ammo[type] = false;
        player.photonView.RPC("GiveAmmo", PhotonTargets.All, type, AmmoPickup.AmmoAmount((Weapon.Type)type), transform.position, -1);
        photonView.RPC("SetAmmo", PhotonTargets.All, ammo[1], ammo[2], ammo[3]);
    }

    /// <summary>The local player who reaches it asks for the ammo it holds.</summary>
    public override void RegisterWithPlayer(NetworkedPlayer player)
    {
        if (player == NetworkedPlayer.myPlayer)
            player.TryGetAmmo(this);
    }
}
