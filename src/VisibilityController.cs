using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decides which players the local player sees (isVisible): itself, those on the screen, and for a
/// while one that shot or was hit (a flash), wherever it is.
/// </summary>
public class VisibilityController : MonoBehaviour
{
    // How far past the screen's edges a player still counts as on it.
    private const float screenMargin = 0.1f;

    private static NetworkedPlayer mainPlayer;
    private static readonly Dictionary<NetworkedPlayer, float> flashes = new Dictionary<NetworkedPlayer, float>();

    public static void SetMainPlayer(NetworkedPlayer player)
    {
        mainPlayer = player;
        flashes.Clear();
    }

    /// <summary>The player shows for duration seconds and then fades out over fade seconds.</summary>
    public static void AddFlash(NetworkedPlayer player, Vector3 position, float duration, float fade)
    {
        flashes[player] = Time.time + duration + fade;
    }

    void LateUpdate()
    {
        if (MatchManager.Instance() == null)
            return;
        Camera camera = Camera.main;
        foreach (NetworkedPlayer player in MatchManager.Instance().NetworkedPlayers())
        {
            float flashEnd;
            player.isVisible = player == mainPlayer
                || (flashes.TryGetValue(player, out flashEnd) && Time.time < flashEnd)
                || (camera != null && OnScreen(camera.WorldToViewportPoint(player.transform.position)));
        }
    }

    private static bool OnScreen(Vector3 viewport)
    {
        return viewport.z > 0f && viewport.x > -screenMargin && viewport.x < 1f + screenMargin && viewport.y > -screenMargin && viewport.y < 1f + screenMargin;
    }
}
