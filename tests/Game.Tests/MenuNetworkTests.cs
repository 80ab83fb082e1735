/*
 * Drives the menu and networking code end to end and checks the rooms, prompts, friend records and
 * chat messages that result. Each test first sets up a returning or first-time profile with
 * MenuWorld and goes online. It then starts a flow by pressing menu buttons or calling
 * NetworkManagerWiz directly, and steps frames with Engine.RunUntil or Engine.Frames until the
 * asynchronous Photon work settles. Friend and party tests create extra Friend chat clients that
 * exchange private messages and channel messages with the game. Results are read back from
 * PhotonNetwork room properties, PlayerPrefs keys and private fields of menu objects.
 */
using System.Linq;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>Matchmaking, friends and parties through the Photon stand-in, from the menu the host builds.</summary>
public class MenuNetworkTests
{
    /// <summary>
    /// Looked up on every use rather than cached, so each test talks to whichever manager instance
    /// its own MenuWorld start created.
    /// </summary>
    static NetworkManagerWiz Net { get { return NetworkManagerWiz.Instance(); } }

    /// <summary>
    /// Reads a named private GameObject field of the connection overlay, so a test can check
    /// whether that prompt is showing.
    /// </summary>
    static GameObject Prompt(string name) { return MenuWorld.Get<GameObject>(ConnectionOverlay.Instance(), name); }

    /// <summary>
    /// Both conditions must hold: the active scene's name must equal the enum's name, and the match
    /// must report that it is in game. A scene that has loaded but has no running match does not
    /// count.
    /// </summary>
    static bool InLevel(Level level) { return SceneManager.GetActiveScene().name == level.ToString() && MatchManager.InGame(); }

    /// <summary>
    /// With no open room to join, quick match creates one for the selected type and loads the map.
    /// </summary>
    [Fact]
    public void QuickMatchWithNoRoomOpenCreatesOneAndLoadsItsMap()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        MenuWorld.Press(MenuStart.Instance, "PlayButton");
        MenuWorld.Press(MenusManager.Instance(), "matchmakingPanelObj/SOLOButton");
        // The connecting prompt must already be showing right after the button press, before any
        // frame has run.
        Assert.True(Prompt("connectingPrompt").activeSelf);
        // RunUntil returns false if the level is not reached within 100 steps, so the assertion
        // fails instead of hanging.
        Assert.True(Engine.RunUntil(() => InLevel(Level.BLITZ), 100));
        // A public solo room is open, visible and capped at 18 players.
        Assert.Equal((true, true, 18), (PhotonNetwork.room.IsOpen, PhotonNetwork.room.IsVisible, PhotonNetwork.room.MaxPlayers));
        Assert.Equal(GameType.SOLO, PhotonNetwork.room.customProperties["gameType"]);
        // The creator's friend id is stored in the room properties, copied from the profile's
        // friendId.
        Assert.Equal(PlayerPrefs.GetString("friendId"), PhotonNetwork.room.customProperties["creatorFriendId"]);
        Assert.Equal(GameType.SOLO, MatchManager.Instance().gameType);
        // A few frames after loading, the message queue must be running again and this player must
        // be the only one left.
        Engine.Frames(3);
        Assert.True(PhotonNetwork.isMessageQueueRunning);
        Assert.Equal(1, MatchManager.PlayersLeft());
        Assert.Empty(Engine.exceptions);
    }

    /// <summary>
    /// Uses Start rather than StartReturning, so the profile is new and this is the player's first
    /// game.
    /// </summary>
    [Fact]
    public void TheFirstGameEverIsAnEasyGameOfItsOwn()
    {
        MenuWorld.Start();
        MenuWorld.Online();
        GameController.SelectedGameType = GameType.DUO;
        Net.JoinRandomGame();
        Assert.True(Engine.RunUntil(() => InLevel(Level.BLITZ), 100));
        // Although DUO was selected, a first game is set to easy difficulty.
        Assert.Equal(Difficulty.EASY, GameController.difficulty);
        // The room is named with six characters drawn from uppercase letters and the digits 2 to
        // 9.
        Assert.Matches("^[A-Z2-9]{6}$", PhotonNetwork.room.Name);
        Assert.Equal((true, 18), (PhotonNetwork.room.IsVisible, PhotonNetwork.room.MaxPlayers));
    }

    /// <summary>
    /// The tutorial uses the INTRO map in a room that is closed, hidden and capped at one player.
    /// </summary>
    [Fact]
    public void TheTutorialIsAClosedRoomOnTheIntroMap()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        Net.DoTutorial();
        Assert.True(Engine.RunUntil(() => InLevel(Level.INTRO), 100));
        Assert.Equal((false, false, 1), (PhotonNetwork.room.IsOpen, PhotonNetwork.room.IsVisible, PhotonNetwork.room.MaxPlayers));
    }

    /// <summary>
    /// Builds a SQUAD private game from the matchmaking panel, then leaves it and rejoins it by its
    /// name.
    /// </summary>
    [Fact]
    public void APrivateGameIsHiddenFromQuickMatchButJoinableByName()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        GameController.SelectedGameType = GameType.SQUAD;
        MenuWorld.Press(MenuStart.Instance, "PlayButton");
        MenuWorld.Press(MenusManager.Instance(), "matchmakingPanelObj/PrivateGameButton");
        Assert.True(Engine.RunUntil(() => InLevel(Level.BLITZ), 100));
        string name = PhotonNetwork.room.Name;
        // The private room is hidden, and in BLITZ SQUAD it is capped at 16 players rather than
        // the public 18.
        Assert.Equal((false, 16), (PhotonNetwork.room.IsVisible, PhotonNetwork.room.MaxPlayers));

        PhotonNetwork.LeaveRoom();
        // The result of this wait is not asserted; it only gives the client time to return to the
        // lobby before joining.
        Engine.RunUntil(() => PhotonNetwork.insideLobby, 50);
        Net.JoinGame(name, true, false, null);
        // Joining by name works even though the room is not visible.
        Assert.True(Engine.RunUntil(() => PhotonNetwork.inRoom, 50));
        Assert.Equal(name, PhotonNetwork.room.Name);
    }

    /// <summary>
    /// The first call, with its third argument true, shows the friend-join failure prompt and stays
    /// on the start menu. The same call with that argument false falls back to quick match and
    /// loads BLITZ.
    /// </summary>
    [Fact]
    public void JoiningAGameThatIsGoneFailsOverToQuickMatchOrTellsAFriendGameFailed()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        Net.JoinGame("GONE42", true, true, null);
        Assert.True(Engine.RunUntil(() => Prompt("joinFriendFailPrompt").activeSelf, 50));
        Assert.Equal(MenuType.START, MenusManager.Instance().GetCurMenuType());
        Assert.False(PhotonNetwork.inRoom);

        Net.JoinGame("GONE42", true, false, null);
        Assert.True(Engine.RunUntil(() => InLevel(Level.BLITZ), 100));
        // The join attempt is reported to analytics with matchNum 0 and the game version.
        Assert.True(MenuWorld.Logged("Analytics: InitiatedJoinMatch {matchNum: 0, gameVersion: 0.1}"));
    }

    /// <summary>
    /// In offline mode a random game shows the loading prompt rather than the connecting prompt.
    /// Leaving offline mode reconnects online with game version 0.1.
    /// </summary>
    [Fact]
    public void OfflineModePlaysAloneAndLeavingItConnectsAgain()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        Net.EnterOfflineMode();
        Assert.True(NetworkManagerWiz.IsInOfflineMode());
        Net.JoinRandomGame();
        Assert.True(Prompt("loadingPrompt").activeSelf);
        Assert.True(Engine.RunUntil(() => InLevel(Level.BLITZ), 100));

        // The room is left before offline mode ends, and only then does the reconnect begin.
        PhotonNetwork.LeaveRoom();
        Net.ExitOfflineMode();
        Assert.True(Engine.RunUntil(() => PhotonNetwork.connected && !PhotonNetwork.offlineMode, 100));
        Assert.False(NetworkManagerWiz.IsInOfflineMode());
        Assert.Equal("0.1", PhotonNetwork.gameVersion);
    }

    /// <summary>
    /// Covers the friend list from end to end: adding friends, a friend coming online, a joinable
    /// game, and removal.
    /// </summary>
    [Fact]
    public void FriendsAreAddedNotifiedPromptedAndRemoved()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        string me = PlayerPrefs.GetString("friendId");
        int changes = 0;
        // Counts the change callbacks, so the test can check that adding a duplicate friend does
        // not fire one.
        NetworkManagerWiz.onFriendStatusesChanged = s => changes++;

        Net.AddFriend("bob", "Bob");
        Net.AddFriend("bob", "Bob");
        Net.AddFriend("ann");
        // Adding bob a second time changes nothing, so there are two changes for two distinct
        // friends.
        Assert.Equal(2, changes);
        // The marshalled list keeps the order in which friends were added, and both are queued for
        // notification.
        Assert.Equal("[\"bob\",\"ann\"]", Net.FriendsListMarshalled());
        Assert.Contains("\"friendIdsToNotify\":[\"bob\",\"ann\"]", PlayerPrefs.GetString("friendsList"));
        Assert.Contains("\"displayName\":\"Bob\"", PlayerPrefs.GetString("friendStatus:bob"));

        // Bob comes online: he is told who added him, and the notify queue empties for him.
        var bob = new Friend("bob");
        // Status is built with this game's own version, so a joinable room will count as
        // compatible.
        var status = new NetworkManagerWiz.FriendStatus(true, "bob", "Bob", Net.GameVersion());
        bob.client.SetOnlineStatus(ChatUserStatus.Online, JsonUtility.ToJson(status));
        // Six seconds of frames run before bob's client is serviced, so the game has had time to
        // send its private message.
        Engine.RunFor(6f);
        bob.client.Service();
        // The message names this player's friendId and says they are online. After it is sent, bob
        // leaves the notify queue and only ann remains.
        Assert.Contains(bob.privateMessages, m => m.Contains("\"friendId\":\"" + me + "\"") && m.Contains("\"isOnline\":true"));
        Assert.Contains("\"friendIdsToNotify\":[\"ann\"]", PlayerPrefs.GetString("friendsList"));

        // Bob in a joinable game of this version: the join prompt offers it, and closes when it no longer is.
        status.joinable = true;
        status.roomName = "ROOM42";
        bob.client.SetOnlineStatus(ChatUserStatus.Online, JsonUtility.ToJson(status));
        // The prompt opens when bob's status reports a joinable room and shows his display name.
        // Another status with joinable false closes it.
        Engine.Frames(2);
        GameObject prompt = MenuWorld.Get<GameObject>(JoinGamePromptController.Instance(), "prompt");
        Assert.True(prompt.activeSelf);
        Assert.Equal("Bob", MenuWorld.Get<UnityEngine.UI.Text>(JoinGamePromptController.Instance(), "friendNameText").text);
        status.joinable = false;
        bob.client.SetOnlineStatus(ChatUserStatus.Online, JsonUtility.ToJson(status));
        Engine.Frames(2);
        Assert.False(prompt.activeSelf);

        // Removing a friend also deletes that friend's stored status key.
        Net.RemoveFriend("bob");
        Assert.False(Net.IsFriend("bob"));
        Assert.False(PlayerPrefs.HasKey("friendStatus:bob"));
        Assert.Equal("[\"ann\"]", Net.FriendsListMarshalled());
    }

    /// <summary>
    /// A plain text private message from an unknown user is ignored without throwing. A
    /// FriendStatus JSON message from the same user adds them as a friend with their display name.
    /// </summary>
    [Fact]
    public void AStrangersStatusMessageMakesAFriendButOtherMessagesDoNot()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        var carl = new Friend("carl");
        carl.client.SendPrivateMessage(PlayerPrefs.GetString("friendId"), "hello");
        Engine.Frames(2);
        Assert.False(Net.IsFriend("carl"));
        Assert.Empty(Engine.exceptions);

        carl.client.SendPrivateMessage(PlayerPrefs.GetString("friendId"), JsonUtility.ToJson(new NetworkManagerWiz.FriendStatus(true, "carl", "Carl", "0.1")));
        Engine.Frames(2);
        Assert.True(Net.IsFriend("carl"));
        Assert.Contains("\"displayName\":\"Carl\"", PlayerPrefs.GetString("friendStatus:carl"));
    }

    /// <summary>
    /// Joining a game lobby subscribes to a chat channel and makes the lobby invite-only. Each name
    /// published on the channel becomes an expected user.
    /// </summary>
    [Fact]
    public void APartyLobbyIsAChatChannelWhoseMembersAreExpectedInTheGame()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        Net.JoinGameLobby("party-1");
        Engine.Frames(2);
        Assert.True(Net.IsInGameLobby("party-1"));
        Assert.True(LobbyManager.Instance().InviteOnly());

        var dana = new Friend("dana");
        // Dana subscribes to the party channel and is serviced before she publishes, so that her
        // name reaches the game.
        dana.client.Subscribe(new[] { "party-1" });
        dana.client.Service();
        Assert.True(dana.client.PublishMessage("party-1", "dana"));
        Engine.Frames(2);
        Assert.Equal(new[] { "dana" }, LobbyManager.expectedUsers);

        // Leaving every lobby clears expectedUsers to null and ends invite-only mode.
        Net.LeaveAllGameLobbies();
        Engine.Frames(2);
        Assert.False(Net.IsInGameLobby("party-1"));
        Assert.Null(LobbyManager.expectedUsers);
        Assert.False(LobbyManager.Instance().InviteOnly());
    }

    /// <summary>
    /// Needs no online step: the invite only opens the native share sheet.
    /// </summary>
    [Fact]
    public void InvitingAFriendOpensTheShareSheetWithAJoinLink()
    {
        MenuWorld.StartReturning();
        Net.InviteFriend();
        ShareSheet sheet = NPBinding.Sharing.lastShown;
        Assert.Equal("Come and battle with me!", sheet.Text);
        // The link carries the friendId and the URL-escaped player name as query values.
        Assert.EndsWith("?friendId=" + PlayerPrefs.GetString("friendId") + "&displayName=" + WWW.EscapeURL(PlayerPrefs.GetString("playerName")), sheet.URL);
    }
}
