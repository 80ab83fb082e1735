/*
 * Plays an AR match through on simulated time. The online start menu's AR button loads the AR map
 * in a room. A second client joins with its own ArClient and player, and the match stays frozen
 * until the ArClients report ready. A death then brings up the results screen, and its Continue
 * button returns to the start menu out of AR mode. Dispose clears the static flags the match sets,
 * because Engine.Reset leaves them as they are.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

/// <summary>AR mode from the main menu: the AR match, played by this client and another.</summary>
public class ArMatchTests : IDisposable
{
    /// <summary>
    /// The local player as MatchWorld holds it. It stays null until the AR map has set the player
    /// up, so the wait after the AR button checks it first.
    /// </summary>
    static NetworkedPlayer Me { get { return MatchWorld.Me; } }

    // The game's statics outlive Engine.Reset: the next test's menu is not in AR mode.
    public void Dispose() { GameController.arMode = ArMatchManager.inArMode = ArMatchManager.freeze = false; }

    [Fact]
    public void TheArButtonStartsAnArMatchThatWaitsForEveryoneReadyAndEndsOutOfArMode()
    {
        MenuWorld.StartReturning(() => ServerSideSettings.settings.maxPlayersPerMap = new[] { 1, 1, 2, 1 });
        MenuWorld.Online();
        MenuWorld.Press(MenusManager.Instance(), "StartMenu/ArModeButton");
        Assert.True(GameController.arMode);
        // AR mode lowers the shadow distance to 4. Leaving AR mode at the end restores 150.
        Assert.Equal(4f, QualitySettings.shadowDistance);
        Assert.True(Engine.RunUntil(() => Me != null && ArClient.mine != null, 2000));
        Assert.Equal("MAP1", SceneManager.GetActiveScene().name);
        Assert.Equal((int)Level.AR, PhotonNetwork.room.customProperties["map"]);
        Assert.True(ArMatchManager.inArMode);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<NetworkedARManager>());

        OtherClient other = OtherClient.JoinRoom("Other");
        ArClient theirs = other.Instantiate("ArClient").GetComponent<ArClient>();
        NetworkedPlayer them = other.Instantiate("NetworkedPlayer").GetComponent<NetworkedPlayer>();
        // The RPC is buffered, so the setup also reaches clients that join later. The other player
        // wears the same head as this one.
        them.photonView.RPC("SetUpPlayer", PhotonTargets.AllBuffered, JsonUtility.ToJson(new NetworkedPlayer.PlayerSetupInfo { headId = Head.SelectedHeadId() }), false);
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<ArClient>().Length);
        // Five seconds past the start timer, the match is still frozen and this player has not
        // spawned, because no ArClient is ready yet.
        Engine.RunFor(MatchManager.StartTimerLength() + 5f);
        Assert.True(ArMatchManager.freeze && Me.MovementLocked());
        Assert.False(Me.hasSpawned);

        MenuWorld.Press(ArMatchManager.Instance, "NetworkedARManager/readyButton");
        Engine.Frame();
        // This client's ready alone is not enough: the freeze still waits for the other ArClient.
        Assert.True(ArClient.mine.ready && ArMatchManager.freeze);
        // The other ArClient reports only ready, with readyForSync and doneScanning false and a
        // sync progress of 0. That is enough to lift the freeze and spawn this player.
        other.Serialize(theirs.photonView, true, false, false, 0f);
        Assert.True(Engine.RunUntil(() => Me.IsAlive(), 100));
        Assert.False(ArMatchManager.freeze);
        // Their player spawns five units to the right of this one, so both players are in the
        // match before the death.
        them.photonView.RPC("SpawnRPC", PhotonTargets.All, Me.transform.position + Vector3.right * 5f, Quaternion.identity);
        Engine.Frame();

        MatchWorld.Dies(them, Me);
        // 3.5 s of simulated time after the death, the match-over menu is up with the AR results
        // panel and a reward of 10.
        Engine.RunFor(3.5f);
        MenuMatchOverMP results = MenuMatchOverMP.Instance();
        Assert.Equal(MenuType.MP_MATCH_OVER, MenusManager.Instance().GetCurMenuType());
        Assert.True(MenuWorld.Get<GameObject>(results, "resultsPanel_AR").activeSelf);
        Assert.False(MenuWorld.Get<GameObject>(results, "resultsPanel_NORMAL").activeSelf);
        Assert.Equal("10", MenuWorld.Get<UnityEngine.UI.Text>(results, "rewardText_AR").text);

        // Continue ends AR mode. The start menu returns, the flags are off, shadows go back to
        // 150, the NetworkedARManager is gone, and no exception was recorded during the whole run.
        MenuWorld.Press(results, "content/dmAnimator/continueButtons/Continue");
        Engine.Frame();
        Assert.Equal(MenuType.START, MenusManager.Instance().GetCurMenuType());
        Assert.False(GameController.arMode || ArMatchManager.inArMode);
        Assert.Equal(150f, QualitySettings.shadowDistance);
        Assert.Null(UnityEngine.Object.FindObjectOfType<NetworkedARManager>());
        Assert.Empty(Engine.exceptions);
    }
}
