using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// A match started from the menu scene as the host builds it, through the game's own matchmaking
/// (NetworkManagerWiz), run until the local player has spawned; and the local player's controls.
/// </summary>
static class MatchWorld
{
    public static NetworkedPlayer Me { get { return NetworkedPlayer.myPlayer; } }

    public static MatchManager Match { get { return MatchManager.Instance(); } }

    /// <summary>before runs on the fresh device, ahead of the menu (see MenuWorld.Start).</summary>
    public static void StartSolo(Action before = null) { Start(GameType.SOLO, false, before); }

    public static void StartDuo(Action before = null) { Start(GameType.DUO, false, before); }

    public static void StartTutorial(Action before = null) { Start(GameType.SOLO, true, before); }

    /// <summary>A match whose room has places for that many bots (the other starts' rooms have none).</summary>
    public static void StartWithBots(GameType type, int bots, Action before = null) { Start(type, false, before, bots); }

    static void Start(GameType type, bool tutorial, Action before, int bots = 0)
    {
        MenuWorld.StartReturning(() => { ServerSideSettings.settings.maxPlayersPerMap = new[] { 1 + bots, 1, 1 + bots, 1 + bots }; before?.Invoke(); });
        MenuWorld.Online();
        GameController.SelectedGameType = type;
        if (tutorial)
            NetworkManagerWiz.Instance().DoTutorial();
        else
        {
            MenuWorld.Press(MenusManager.Instance(), "StartMenu/PlayButton");
            MenuWorld.Press(MenusManager.Instance(), "matchmakingPanelObj/" + type + "Button");
        }
        if (!Engine.RunUntil(() => Me != null && Me.IsAlive(), 2000))
            throw new TimeoutException("the local player did not spawn");
    }

    /// <summary>The move stick held in that direction (zero lets it go).</summary>
    public static void Move(float x, float z)
    {
        Engine.Axis("Horizontal", x);
        Engine.Axis("Vertical", z);
    }

    /// <summary>
    /// Another client's player joins and its copy here is set up and spawned there, as this client
    /// receives them (SetUpPlayer, SpawnRPC); its client runs nowhere, so it stays where the stream
    /// and RPCs a test sends for it put it.
    /// </summary>
    public static NetworkedPlayer AddPlayer(Vector3 at, string name = "Other")
    {
        OtherClient client = OtherClient.JoinRoom(name);
        NetworkedPlayer other = PhotonNetwork.Instantiate("NetworkedPlayer", at, Quaternion.identity, 0).GetComponent<NetworkedPlayer>();
        other.photonView.TransferOwnership(client.player.ID);
        clients[other] = client;
        // Its Awake took the camera while the new view was still this client's.
        FollowPlayer.Instance().SetPlayer(Me);
        var setup = new NetworkedPlayer.PlayerSetupInfo { headId = Head.SelectedHeadId() };
        other.photonView.RPC("SetUpPlayer", PhotonTargets.AllBuffered, JsonUtility.ToJson(setup), false);
        other.photonView.RPC("SpawnRPC", PhotonTargets.All, at, Quaternion.identity);
        Engine.Frame();
        return other;
    }

    static readonly Dictionary<NetworkedPlayer, OtherClient> clients = new Dictionary<NetworkedPlayer, OtherClient>();

    /// <summary>
    /// A player's health: its own here, else as its client takes the hits it was sent (HitCheck,
    /// MeleeHitCheck: the damage first), with nothing worn.
    /// </summary>
    public static float Health(NetworkedPlayer player)
    {
        if (player.photonView.isMine) return player.health;
        return 1f - clients[player].rpcs.Where(r => r.view == player.photonView.viewID && r.method.EndsWith("HitCheck")).Sum(r => (float)r.args[0]);
    }

    /// <summary>What another client sends when its player dies from the killer's shot (null: the zone).</summary>
    public static void Dies(NetworkedPlayer other, NetworkedPlayer killer)
    {
        other.photonView.RPC("Die", PhotonTargets.All, Vector3.forward, 1f);
        if (killer != null)
            Match.photonView.RPC("ReportKill", PhotonTargets.All, killer.photonView.owner, -1, other.photonView.owner, -1, (int)Scoreboard.ScoreType.KILL);
        else
            Match.photonView.RPC("ReportBoundsDeath", PhotonTargets.All, other.photonView.owner, -1);
    }

    /// <summary>A shot for that damage hits the player, from the shooter (null: from nowhere).</summary>
    public static void Hit(NetworkedPlayer victim, float damage, NetworkedPlayer shooter = null)
    {
        victim.photonView.RPC("HitCheck", PhotonTargets.All, damage, victim.transform.position, Vector3.forward, shooter != null ? shooter.photonView.viewID : -1, -1, Weapon.Effect.NONE);
    }

    /// <summary>The attack stick held (dragged that way, or only pressed when zero; null lets it go).</summary>
    public static void Attack(Vector2? aim)
    {
        Engine.Axis("Fire1", aim != null ? 1f : 0f);
        Engine.Axis("AimHorizontal", aim != null ? aim.Value.x : 0f);
        Engine.Axis("AimVertical", aim != null ? aim.Value.y : 0f);
    }

    /// <summary>A field of the local player, any access.</summary>
    public static T Get<T>(string field) { return MenuWorld.Get<T>(Me, field); }

    /// <summary>A quick match in offline mode, the bots at that difficulty, run until the local player has spawned.</summary>
    public static void StartOffline(Difficulty difficulty)
    {
        MenuWorld.StartReturning();
        GameController.difficulty = difficulty;
        NetworkManagerWiz.Instance().EnterOfflineMode();
        NetworkManagerWiz.Instance().JoinRandomGame();
        if (!Engine.RunUntil(() => Me != null && Me.IsAlive(), 2000))
            throw new TimeoutException("the local player did not spawn");
    }
}
