using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs a match in a level scene; there is one only while a match is on. It makes the local player;
/// the master assigns teams, starts the match once the start timer is over and spawns everyone.
/// The players still in the match are the remaining ones; a match ends for the local player when
/// its team is dead or the last one standing.
/// </summary>
public class MatchManager : Photon.PunBehaviour
{
    // Seconds a match waits for players before it starts (the tutorial starts at once).
    private const float startTimerLength = 10f;
    // Seconds the end of a match shows before the results.
    private const float endDelay = 3f;
    // Teammates land this far apart.
    private const float teamSpacing = 1.5f;
    private const string botPrefabPath = "Prefabs/AIPlayer";

    public GameType gameType;
    public static bool isInTutorial;

    private readonly List<NetworkedPlayer> networkedPlayers = new List<NetworkedPlayer>();
    // Everyone who took part, dead or alive.
    private readonly List<ScoreboardEntry> scores = new List<ScoreboardEntry>();
    private bool matchStarted;
    private bool matchEnded;
    private bool masterRunning;
    private float startTime;
    private int teamSlots;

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

    /// <summary>The menus make way for the match, and the local player joins it.</summary>
    void Start()
    {
        isInTutorial = TutorialManager.Current() != null;
        startTime = Time.time;
        if (MenusManager.Instance() != null)
            MenusManager.Instance().CloseAllMenus();
        // Each match is scored, whether the main menu or PlayAgain started it.
        if (MenuMatchOverMP.Instance() != null)
            MenuMatchOverMP.Instance().ClearDonePopulate();
        if (ConnectionOverlay.Instance() != null)
            ConnectionOverlay.Instance().Hide();
        if (PhotonNetwork.inRoom)
            NetworkedPlayer.Create();
        if (PhotonNetwork.isMasterClient)
            StartCoroutine(RunMatch());
    }

    /// <summary>
    /// The master's part: when the start timer is over (or the room is full), and no AR player is still
    /// getting ready, the room closes and every player spawns, a team together around its first member's spawn point.
    /// </summary>
    IEnumerator RunMatch()
    {
        masterRunning = true;
        do
            yield return null;
        while (ArMatchManager.freeze || !matchStarted && Time.time < startTime + StartTimerLength() && (PhotonNetwork.room == null || PhotonNetwork.room.PlayerCount < PhotonNetwork.room.MaxPlayers));
        CloseRoom();
        yield return AddBots();
        ForceMatchStarted();
        var teamSpawns = new Dictionary<int, Vector3>();
        foreach (NetworkedPlayer player in networkedPlayers.ToArray())
        {
            if (player == null || player.hasSpawned || player.isDead)
                continue;
            Vector3 position = player.nextSpawnPosition != Vector3.zero ? player.nextSpawnPosition : Arena.Current().GetNextSpawnPoint().position;
            if (player.HasTeam())
            {
                Vector3 first;
                if (teamSpawns.TryGetValue(player.teamId, out first))
                    position = first + Vector3.right * teamSpacing * networkedPlayers.Count(p => p.teamId == player.teamId && p.hasSpawned);
                else
                    teamSpawns[player.teamId] = position;
            }
            // A human alone lands where it prepared to (DoSpawn); a teammate, a bot and the tutorial's
            // player where the master says.
            if (!player.HasTeam() && !(player is AIPlayer) && !isInTutorial)
                player.photonView.RPC("DoSpawn", PhotonTargets.All);
            else
                player.photonView.RPC("DoSpawnWithPosition", PhotonTargets.All, position);
        }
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
        return isInTutorial ? 0f : startTimerLength;
    }

    /// <summary>Seconds until the match starts; 0 once it has.</summary>
    public float StartTimeLeft()
    {
        return matchStarted ? 0f : Mathf.Max(0f, startTime + StartTimerLength() - Time.time);
    }

    /// <summary>A player joins the match (and the scoreboard); in team modes the master gives it a team.</summary>
    public void AddNetworkedPlayer(NetworkedPlayer player)
    {
        if (!networkedPlayers.Contains(player)) networkedPlayers.Add(player);
        if (Score(Owner(player), player.AiPhotonViewId()) == null)
            scores.Add(new ScoreboardEntry { name = player.name, player = Owner(player), aiViewId = player.AiPhotonViewId() });
        if (!matchStarted)
            UIManager.lastMatchmakingChange = Time.time;
        if (PhotonNetwork.isMasterClient && TeamSize() > 1 && !player.HasTeam())
            player.photonView.RPC("AssignTeam", PhotonTargets.AllBuffered, teamSlots++ / TeamSize());
    }

    private int TeamSize()
    {
        return gameType == GameType.DUO ? 2 : gameType == GameType.SQUAD ? 4 : 1;
    }

    /// <summary>A player leaves the match (dead or gone); the last team standing wins.</summary>
    public void RemoveNetworkedPlayer(NetworkedPlayer player)
    {
        if (!networkedPlayers.Remove(player))
            return;
        NetworkedPlayer me = NetworkedPlayer.myPlayer;
        if (matchStarted && !matchEnded && me != null && me.IsAlive() && RemainingTeams() <= 1)
            StartCoroutine(EndForMe(1));
    }

    public IEnumerable<NetworkedPlayer> NetworkedPlayers()
    {
        return networkedPlayers;
    }

    public int RemainingPlayers()
    {
        return networkedPlayers.Count;
    }

    public int TotalPlayers()
    {
        return scores.Count;
    }

    /// <summary>A player without a team is a team of its own.</summary>
    public int RemainingTeams()
    {
        return networkedPlayers.Select(p => p.HasTeam() ? (object)p.teamId : p).Distinct().Count();
    }

    public int Totalteams()
    {
        return scores.Select(s => s.teamId >= 0 ? (object)s.teamId : s).Distinct().Count();
    }

    public List<ScoreboardEntry> ScoresList()
    {
        foreach (NetworkedPlayer p in networkedPlayers)
        {
            ScoreboardEntry entry = Score(Owner(p), p.AiPhotonViewId());
            if (entry != null)
            {
                entry.name = p.name;
                entry.teamId = p.teamId;
            }
        }
        return scores;
    }

    /// <summary>The local player's entry; false when it is not on the scoreboard.</summary>
    public bool MyScore(out ScoreboardEntry score)
    {
        score = Score(PhotonNetwork.player, -1);
        return score != null;
    }

    /// <summary>The match is over and the local player has left its room: its results are out.</summary>
    public bool GameHasEnded()
    {
        return matchEnded && !PhotonNetwork.inRoom;
    }

    /// <summary>The ragdolls the match left under the manager go before the next match.</summary>
    public void CleanUp()
    {
        foreach (Rigidbody ragdoll in GetComponentsInChildren<Rigidbody>(true))
            Destroy(ragdoll.gameObject);
    }

    public void ForceMatchStarted()
    {
        if (matchStarted)
            return;
        matchStarted = true;
        SoundManager.PlayWindLoop();
        if (ZoneController.Instance() != null)
            ZoneController.Instance().StartZone();
    }

    /// <summary>The local player leaves the match for the results (or the main menu after an error or the tutorial).</summary>
    public void EndMatch(int withError = -1)
    {
        matchEnded = true;
        StopAllCoroutines();
        if (PhotonNetwork.inRoom)
            PhotonNetwork.LeaveRoom();
        if (UIManager.Instance() != null)
            UIManager.Instance().HideGameplayUI();
        if (MenusManager.Instance() != null)
            MenusManager.Instance().OpenMenu(withError >= 0 || isInTutorial ? MenuType.START : MenuType.MP_MATCH_OVER);
    }

    /// <summary>No one else joins: the room leaves matchmaking.</summary>
    public void CloseRoom()
    {
        if (PhotonNetwork.isMasterClient && PhotonNetwork.room != null)
        {
            PhotonNetwork.room.IsOpen = false;
            PhotonNetwork.room.IsVisible = false;
        }
    }

    /// <summary>The new master carries the match on.</summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (newMasterClient == PhotonNetwork.player && !masterRunning && !matchEnded)
            StartCoroutine(RunMatch());
    }

    /// <summary>The dead local player's match ends once its team is dead; its rank is then the teams left, plus one.</summary>
    public void WaitForTeamToDie(List<NetworkedPlayer> team)
    {
        StartCoroutine(WaitForTeam(new List<NetworkedPlayer>(team)));
    }

    IEnumerator WaitForTeam(List<NetworkedPlayer> team)
    {
        do
            yield return null;
        while (team.Any(p => p != null && p.IsAlive()));
        if (!matchEnded)
            yield return EndForMe(RemainingTeams() + 1);
    }

    IEnumerator EndForMe(int rank)
    {
        matchEnded = true;
        if (!isInTutorial)
            SoundManager.PlaySound2D(GameSound.Gameplay_MatchEnd, 1f);
        if (UIManager.Instance() != null)
            UIManager.Instance().CoverScreen();
        // The kill that ended the match is reported right after the death: score once it is in.
        yield return null;
        if (MenuMatchOverMP.Instance() != null)
            MenuMatchOverMP.Instance().Populate(rank, TeamSize() > 1 ? Totalteams() : TotalPlayers());
        yield return new WaitForSeconds(endDelay);
        EndMatch();
    }

    private ScoreboardEntry Score(PhotonPlayer player, int aiViewId)
    {
        return scores.FirstOrDefault(s => s.aiViewId == aiViewId && (aiViewId >= 0 || s.player == player));
    }

    // A bot is scored under the master, as the reports name it.
    static PhotonPlayer Owner(NetworkedPlayer player)
    {
        return player.AiPhotonViewId() >= 0 ? PhotonNetwork.masterClient : player.photonView.owner;
    }

    static NetworkedPlayer Player(int viewId)
    {
        PhotonView view = PhotonView.Find(viewId);
        NetworkedPlayer player;
        return view != null && NetworkedPlayer.TryGetFromPhotonView(view, out player) ? player : null;
    }

    /// <summary>A bot lands beside the first human of its team, after the bots already placed there.</summary>
    public void PlaceAINearHumanTeammate(NetworkedPlayer bot)
    {
        NetworkedPlayer human = networkedPlayers.FirstOrDefault(p => p != null && !(p is AIPlayer) && p.IsTeammate(bot));
        if (human == null)
            return;
        int place = networkedPlayers.OfType<AIPlayer>().TakeWhile(p => p != bot).Count(p => p.IsTeammate(bot)) + 1;
        bot.SetSpawnPosition(human.nextSpawnPosition + Vector3.right * teamSpacing * place);
    }

    /// <summary>A human's spawn point moved: its bot teammates move with it.</summary>
    public void InformAIsOfSpawnChange(NetworkedPlayer player)
    {
        foreach (NetworkedPlayer bot in networkedPlayers.OfType<AIPlayer>().Where(p => p.IsTeammate(player)).ToArray())
            PlaceAINearHumanTeammate(bot);
    }

    public List<AIPlayer> AITeammates(AIPlayer bot)
    {
        return networkedPlayers.OfType<AIPlayer>().Where(p => p != bot && p.IsTeammate(bot)).ToList();
    }

    /// <summary>The master fills the room's empty places with bots, each with a random head and a name as players have.</summary>
    IEnumerator AddBots()
    {
        int count = PhotonNetwork.room != null ? PhotonNetwork.room.MaxPlayers - PhotonNetwork.room.PlayerCount : 0;
        PrefabFactory.PrefabEntry[] heads = PrefabFactory.Instance.headEntries;
        for (int i = 0; i < count; i++)
        {
            AIPlayer bot = PhotonNetwork.Instantiate(botPrefabPath, new Vector3(0f, -100f, 0f), Quaternion.identity, 0).GetComponent<AIPlayer>();
            var setup = new NetworkedPlayer.PlayerSetupInfo { headId = heads[Random.Range(0, heads.Length)].id, name = GameController.RandomName(true) };
            bot.photonView.RPC("SetUpPlayer", PhotonTargets.AllBuffered, JsonUtility.ToJson(setup), false);
            bot.MakeDrops();
        }
        // The bots join the match as they start.
        yield return null;
    }

    [PunRPC]
    protected void ReportKill(PhotonPlayer killer, int killerAiViewId, PhotonPlayer victim, int victimAiViewId, int scoreType)
    {
        ScoreboardEntry killerScore = Score(killer, killerAiViewId);
        ScoreboardEntry victimScore = Score(victim, victimAiViewId);
        if (killerScore != null && killerScore != victimScore && scoreType == (int)Scoreboard.ScoreType.KILL)
            killerScore.kills++;
        ReportBoundsDeath(victim, victimAiViewId);
    }

    /// <summary>The master tells the teammates of both: bots come to help or join in.</summary>
    [PunRPC]
    protected void ReportHit(int victimViewId, int hitterViewId)
    {
        NetworkedPlayer victim = Player(victimViewId);
        NetworkedPlayer hitter = Player(hitterViewId);
        if (victim == null || hitter == null)
            return;
        foreach (NetworkedPlayer p in networkedPlayers.ToArray())
        {
            if (p == victim || p == hitter)
                continue;
            if (p.IsTeammate(victim))
                p.InformOfAttackedTeammate(hitter);
            if (p.IsTeammate(hitter))
                p.InformOfAttackingTeammate(victim);
        }
    }

    [PunRPC]
    protected void ReportBoundsDeath(PhotonPlayer victim, int victimAiViewId)
    {
        ScoreboardEntry victimScore = Score(victim, victimAiViewId);
        if (victimScore != null)
            victimScore.dead = true;
        if (UIManager.Instance() != null)
            UIManager.Instance().RefreshPlayerList(ScoresList());
    }

    /// <summary>The master tells a bot's teammates whom it attacks: bots join in.</summary>
    [PunRPC]
    protected void ReportTarget(int aiViewId, int targetViewId)
    {
        NetworkedPlayer bot = Player(aiViewId);
        NetworkedPlayer target = Player(targetViewId);
        if (bot == null || target == null)
            return;
        foreach (NetworkedPlayer p in networkedPlayers.ToArray())
            if (p != bot && p != target && p.IsTeammate(bot))
                p.InformOfAttackingTeammate(target);
    }
}
