using UnityEngine;

/// <summary>
/// The match's network texts, such as where the player spawns next.
/// </summary>
public class NetworkGUIManager : MonoBehaviour
{
    private static NetworkGUIManager networkGUIManager;

    public static NetworkGUIManager Instance()
    {
        return networkGUIManager;
    }

    void Awake()
    {
        networkGUIManager = this;
    }

    public void SetNextSpawnText()
    {
        // TODO [11]
    }
}
