/// <summary>
/// A health pack lying in the world; the master gives it to the player who picks it up.
/// </summary>
public class HealthPickup : WorldPickup
{
    [PunRPC]
    protected void PickUp(int playerViewId)
    {
        // TODO [13] master: RPC GiveHealthPickup(id) on that player, then hide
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
