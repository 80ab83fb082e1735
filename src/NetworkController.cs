/// <summary>
/// The match's network object: the master grants the bonus gun a player brought.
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
        // TODO [11]
    }

    [PunRPC]
    protected void CheckForBonusGunError(int playerViewId)
    {
        // TODO [11]
    }
}
