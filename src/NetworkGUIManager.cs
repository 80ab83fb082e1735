using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match's network texts, such as when the player spawns next: the seconds left before the
/// match starts, shown until the player has spawned.
/// </summary>
public class NetworkGUIManager : MonoBehaviour
{
    [SerializeField] private Text nextSpawnText;

    private bool showingNextSpawn;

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
        showingNextSpawn = true;
        Update();
    }

    void Update()
    {
        if (!showingNextSpawn)
            return;
        NetworkedPlayer me = NetworkedPlayer.myPlayer;
        showingNextSpawn = me != null && !me.hasSpawned && MatchManager.Instance() != null;
        nextSpawnText.gameObject.SetActive(showingNextSpawn);
        if (showingNextSpawn)
            nextSpawnText.text = Mathf.CeilToInt(MatchManager.Instance().StartTimeLeft()).ToString();
    }
}
