using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a match in a level scene; there is one only while a match is on.
/// </summary>
public class MatchManager : Photon.PunBehaviour
{
    public GameType gameType;
    public static bool isInTutorial;

    private readonly List<NetworkedPlayer> networkedPlayers = new List<NetworkedPlayer>();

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

    public static float StartTimerLength()
    {
        // TODO [11] the start timer
        return 0f;
    }

    public void AddNetworkedPlayer(NetworkedPlayer player)
    {
        if (!networkedPlayers.Contains(player)) networkedPlayers.Add(player);
    }

    public void RemoveNetworkedPlayer(NetworkedPlayer player)
    {
        networkedPlayers.Remove(player);
    }

    public IEnumerable<NetworkedPlayer> NetworkedPlayers()
    {
        return networkedPlayers;
    }

    public int RemainingPlayers()
    {
        // TODO [11]
        return 0;
    }

    public int TotalPlayers()
    {
        // TODO [11]
        return 0;
    }

    public int RemainingTeams()
    {
        // TODO [11]
        return 0;
    }

    public int Totalteams()
    {
        // TODO [11]
        return 0;
    }

    public List<ScoreboardEntry> ScoresList()
    {
        // TODO [11]
        return new List<ScoreboardEntry>();
    }

    public bool MyScore(out ScoreboardEntry score)
    {
        // TODO [15] the local player's entry
        score = null;
        return false;
    }

    public bool GameHasEnded()
    {
        // TODO [15]
        return false;
    }

    public void CleanUp()
    {
        // TODO [15] what a match leaves behind before the next
    }

    public void ForceMatchStarted()
    {
        // TODO [11]
    }

    public void ForceMatchEnded()
    {
        // TODO [11]
    }

    public void EndMatch(int withError = -1)
    {
        // TODO [11] end the match and leave the room (withError: the join-fail code)
    }

    public void CloseRoom()
    {
        // TODO [11]
    }

    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        // TODO [11]
    }

    public void WaitForTeamToDie(List<NetworkedPlayer> team)
    {
        // TODO [11] end the match for the local player once the team is dead
    }

    public void PlaceAINearHumanTeammate(NetworkedPlayer bot)
    {
        // TODO [14]
    }

    public void InformAIsOfSpawnChange(NetworkedPlayer player)
    {
        // TODO [14]
    }

    public List<AIPlayer> AITeammates(AIPlayer bot)
    {
        // TODO [14]
        return new List<AIPlayer>();
    }

    [PunRPC]
    protected void ReportKill(PhotonPlayer killer, int killerAiViewId, PhotonPlayer victim, int victimAiViewId, int scoreType)
    {
        // TODO [11]
    }

    [PunRPC]
    protected void ReportHit(int victimViewId, int hitterViewId)
    {
        // TODO [11]
    }

    [PunRPC]
    protected void ReportBoundsDeath(PhotonPlayer victim, int victimAiViewId)
    {
        // TODO [11]
    }

    [PunRPC]
    protected void ReportTarget(int aiViewId, int targetViewId)
    {
        // TODO [14]
    }
}
