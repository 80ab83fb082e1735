using UnityEngine;

/// <summary>
/// Runs a match in a level scene; there is one only while a match is on.
/// </summary>
public class MatchManager : MonoBehaviour
{
    public GameType gameType;

    private static MatchManager matchManager;

    public static MatchManager Instance()
    {
        return matchManager;
    }

    /// <summary>
    /// The game type is the room's; an offline room has no properties and uses the selected one.
    /// </summary>
    void Awake()
    {
        matchManager = this;
        if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey("gameType"))
            gameType = (GameType)PhotonNetwork.room.customProperties["gameType"];
        else
            gameType = GameController.SelectedGameType;
    }

    public static bool InGame()
    {
        return matchManager != null;
    }

    public static int PlayersLeft()
    {
        return InGame() && PhotonNetwork.room != null ? PhotonNetwork.room.PlayerCount : 0;
    }
}
