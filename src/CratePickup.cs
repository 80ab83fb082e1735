using System.Collections.Generic;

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

    [PunRPC]
    protected void AddPickup(int pickupViewId)
    {
        // TODO [13] crate the pickup of that view into this crate and add it to contents
    }

    [PunRPC]
    protected void SetAmmo(bool light, bool medium, bool heavy)
    {
        lightAmmo = light;
        mediumAmmo = medium;
        heavyAmmo = heavy;
    }

    [PunRPC]
    protected void RequestAmmo(int playerViewId, int type)
    {
        // TODO [13] master: give that player the ammo of this type
    }

    [PunRPC]
    protected void PickUp(int playerViewId)
    {
        // TODO [13] master: hand the contents to the player
    }
}
