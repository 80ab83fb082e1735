using System;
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

    static void Start(GameType type, bool tutorial, Action before)
    {
        MenuWorld.StartReturning(before);
        MenuWorld.Online();
        GameController.SelectedGameType = type;
        if (tutorial)
            NetworkManagerWiz.Instance().DoTutorial();
        else
            NetworkManagerWiz.Instance().JoinRandomGame();
        if (!Engine.RunUntil(() => Me != null && Me.IsAlive(), 2000))
            throw new TimeoutException("the local player did not spawn");
    }

    /// <summary>The move stick held in that direction (zero lets it go).</summary>
    public static void Move(float x, float z)
    {
        Engine.Axis("Horizontal", x);
        Engine.Axis("Vertical", z);
    }

    /// <summary>A field of the local player, any access.</summary>
    public static T Get<T>(string field) { return MenuWorld.Get<T>(Me, field); }
}
