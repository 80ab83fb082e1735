/// <summary>
/// A health pack lying in the world; the master gives it to the player who picks it up.
/// </summary>
public class HealthPickup : WorldPickup
{
    /// <summary>Master: as the weapon's, a hidden pack is taken only from a crate.</summary>
    [PunRPC]
    protected void PickUp(int playerViewId)
    {
        PhotonView view = PhotonView.Find(playerViewId);
        NetworkedPlayer player;
        if (!PhotonNetwork.isMasterClient || (isHidden && crateId == -1) || view == null || !NetworkedPlayer.TryGetFromPhotonView(view, out player))
            return;
        player.photonView.RPC("GiveHealthPickup", PhotonTargets.All, photonView.viewID);
        isHidden = true;
        Uncrate();
    }

    public override void RegisterWithPlayer(NetworkedPlayer player)
    {
        player.RegisterHealthPickupForComparison(this);
    }

    public override void DeregisterWithPlayer(NetworkedPlayer player)
    {
        player.DeregisterHealthPickupForComparison(this);
    }
}
