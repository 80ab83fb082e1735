using UnityEngine;

/// <summary>
/// Decides which players the local player sees (isVisible); a shot makes its shooter flash into view.
/// </summary>
public class VisibilityController : MonoBehaviour
{
    private static NetworkedPlayer mainPlayer;

    public static void SetMainPlayer(NetworkedPlayer player)
    {
        mainPlayer = player;
    }

    public static void AddFlash(NetworkedPlayer player, Vector3 position, float duration, float fade)
    {
        // TODO [11] show the player for the flash; set isVisible each frame
    }
}
