using UnityEngine;

/// <summary>
/// The match camera that follows the player; there is none in the menus.
/// </summary>
public class FollowPlayer : MonoBehaviour
{
    private static FollowPlayer followPlayer;

    public static FollowPlayer Instance()
    {
        return followPlayer;
    }

    void Awake()
    {
        followPlayer = this;
    }

    public void SetPlayer(NetworkedPlayer player)
    {
        // TODO [11] follow the player
    }
}
