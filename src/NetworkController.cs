/// <summary>
/// The match's network object: the master grants the bonus gun a player brought (Arena.GiveBonusGun),
/// once, and again if the player says it never came.
/// </summary>
public class NetworkController : Photon.PunBehaviour
{
    public static NetworkController instance;

    void Awake()
    {
        instance = this;
    }

    [PunRPC]
    protected void GrantBonusGun(int playerViewId)
    {
        Arena.Current().GrantBonusGun(playerViewId, false);
    }

    [PunRPC]
    protected void CheckForBonusGunError(int playerViewId)
    {
        Arena.Current().GrantBonusGun(playerViewId, true);
    }
}
