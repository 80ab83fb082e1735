using UnityEngine;

/// <summary>
/// The arena's respawn timing, read by the players of a match.
/// </summary>
public class ArenaUIController : MonoBehaviour
{
    public float respawnTime;
    public float timeBeforeRespawn;

    private static ArenaUIController arenaUIController;

    public static ArenaUIController Instance()
    {
        return arenaUIController;
    }

    void Awake()
    {
        arenaUIController = this;
    }
}
