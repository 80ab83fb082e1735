using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using static MatchWorld;

/// <summary>Quick matches after the first, the bots' hits, every match scored, a friend's room, a rider's bite, the HUD's dismount and emote, the menu music.</summary>
public class MatchFixesTests
{
    static UIManager Hud { get { return UIManager.Instance(); } }

    /// <summary>The other player of a solo match dies, the local player wins, and Continue leaves the results for the main menu.</summary>
    static void WinAndContinue()
    {
        // The opponent stands 5 units away; 3.5 seconds after its death the match-over menu must
        // be up before Continue is pressed.
        Dies(AddPlayer(Me.transform.position + Vector3.right * 5f), null);
        Engine.RunFor(3.5f);
        Assert.Equal(MenuType.MP_MATCH_OVER, MenusManager.Instance().GetCurMenuType());
        MenuWorld.Press(MenuMatchOverMP.Instance(), "content/dmAnimator/continueButtons/Continue");
    }

    static void QuickMatch()
    {
        MenuWorld.Press(MenusManager.Instance(), "StartMenu/PlayButton");
        MenuWorld.Press(MenusManager.Instance(), "matchmakingPanelObj/SOLOButton");
    }

    /// <summary>A room as another player's game makes it (CreateGame): its map, game type, settings and creator, listed in the lobby.</summary>
    static RoomOptions GameRoom(Level map, GameType type, string creatorFriendId)
    {
        var properties = new Hashtable { { "map", (int)map }, { "gameType", type }, { "settings", JsonUtility.ToJson(ServerSideSettings.settings) },
            { "creator", creatorFriendId }, { "creatorFriendId", creatorFriendId } };
        // Photon matches random joins only against properties listed for the lobby, so gameType is
        // listed here.
        return new RoomOptions { maxPlayers = 4, customRoomProperties = properties, CustomRoomPropertiesForLobby = new[] { "creator", "creatorFriendId", "gameType" } };
    }

    /// <summary>The local player walks up to the raptor and presses the HUD's prompt to mount it.</summary>
    static void Ride()
    {
        WorldDinosaur dino = Object.FindObjectsOfType<WorldDinosaur>().Single(d => d.dinoType == WorldDinosaur.Type.RAPTOR);
        Me.transform.position = dino.transform.position + Vector3.left * 2f;
        // Two frames let the HUD show the mount prompt, and one second lets the mount finish.
        Engine.Frames(2);
        MenuWorld.Press(Hud, "slots/dinoPrompt");
        Engine.RunFor(1f);
        Assert.True(Me.IsOnDino());
    }

    [Fact]
    public void AQuickMatchAfterTheFirstScoredOneJoinsARandomRoomOfTheEventsGameType()
    {
        // With hasPlayedFirstGame cleared, the first match must not join a random room.
        StartSolo(() => PlayerPrefs.DeleteKey("hasPlayedFirstGame"));
        Assert.False(MenuWorld.Logged("PHOTON JoinRandomGame"));
        WinAndContinue();
        OtherClient.CreateRoom("Stranger", "DUO42", "", GameRoom(Level.BLITZ, GameType.DUO, "stranger"));
        // The event's game type, DUO, matches the DUO42 room, so the quick match is expected to
        // join that room.
        EventManager.Instance.currentEventInfo = new EventManager.EventInfo { gameType = GameType.DUO };
        QuickMatch();
        Assert.True(Engine.RunUntil(() => PhotonNetwork.inRoom, 200));
        Assert.True(MenuWorld.Logged("PHOTON JoinRandomGame"));
        Assert.Equal("DUO42", PhotonNetwork.room.Name);
    }

    [Fact]
    public void TheMenuMusicFadesForAMatchGivesWayToTheWindOnceItIsUnderWayAndIsBackAfter()
    {
        MenuWorld.StartReturning(() => ServerSideSettings.settings.maxPlayersPerMap = new[] { 2, 1, 2, 2 });
        AudioSource music = GameObject.Find("SoundManager").transform.Find("menuMusic").GetComponent<AudioSource>();
        Assert.Equal(("music", true), (music.clip.name, music.isPlaying));
        MenuWorld.Online();
        QuickMatch();
        Assert.True(Engine.RunUntil(MatchManager.InGame, 500));
        Engine.RunFor(7f);
        // Seven seconds in, the music has stopped; once the player is alive the same source plays
        // wind, and at match over it plays the music clip again.
        Assert.False(music.isPlaying);
        Assert.True(Engine.RunUntil(() => Me != null && Me.IsAlive(), 2000));
        Assert.Equal(("wind", true), (music.clip.name, music.isPlaying));
        Dies(Me, null);
        Assert.True(Engine.RunUntil(() => MenusManager.Instance().GetCurMenuType() == MenuType.MP_MATCH_OVER, 500));
        Assert.Equal(("music", true), (music.clip.name, music.isPlaying));
    }

    [Fact]
    public void ABotsShotHurtsThePlayer()
    {
        StartWithBots(GameType.SOLO, 1);
        AIPlayer bot = Match.NetworkedPlayers().OfType<AIPlayer>().Single();
        bot.transform.position = Me.transform.position + Vector3.right * 4f;
        // With its destination set to where it stands, the bot stays 4 units away; it gets a light
        // weapon through the networked RPC.
        bot.SetDestination(bot.transform.position);
        bot.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetWeaponDescriptor(Rarity.COUNT, Weapon.Type.LIGHT), false);
        Assert.True(Engine.RunUntil(() => Me.health < 1f, 400));
    }

    [Fact]
    public void AQuickMatchFromTheMainMenuAfterAnotherIsScoredToo()
    {
        StartSolo();
        WinAndContinue();
        // highScore before the second match must rise, and two online matches must be counted.
        int xp = PlayerPrefs.GetInt("highScore");
        QuickMatch();
        Assert.True(Engine.RunUntil(() => Me != null && Me.IsAlive(), 2000));
        WinAndContinue();
        Assert.True(PlayerPrefs.GetInt("highScore") > xp);
        Assert.Equal(2, GameController.playerStats.onlineMatches);
    }

    [Fact]
    public void JoiningAFriendsRoomFromItsPromptLoadsTheFriendsMap()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        OtherClient.CreateRoom("Bob", "ROOM42", "", GameRoom(Level.MAP1, GameType.SOLO, "bob"));
        NetworkManagerWiz.Instance().AddFriend("bob", "Bob");
        var bob = new Friend("bob");
        // The friend's status names the game version and room ROOM42, and it is sent as JSON in
        // its chat status, which raises the join prompt.
        var status = new NetworkManagerWiz.FriendStatus(true, "bob", "Bob", NetworkManagerWiz.Instance().GameVersion(), null, true, "ROOM42");
        bob.client.SetOnlineStatus(ChatUserStatus.Online, JsonUtility.ToJson(status));
        Assert.True(Engine.RunUntil(() => MenuWorld.Get<GameObject>(JoinGamePromptController.Instance(), "prompt").activeSelf, 500));
        MenuWorld.Press(JoinGamePromptController.Instance(), "prompt/Join");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == Level.MAP1.ToString() && Me != null, 200));
        Assert.Equal("ROOM42", PhotonNetwork.room.Name);
    }

    [Fact]
    public void ATapOfTheAttackStickWhileRidingBitesAnEnemyInReach()
    {
        StartSolo();
        Ride();
        NetworkedPlayer prey = AddPlayer(Me.transform.position + Vector3.right * 1.5f, "Prey");
        Me.GetBody().bodyPivot.rotation = Quaternion.LookRotation(Vector3.right);
        // Pressing the stick at its centre and releasing it two frames later makes a tap; the
        // prey, 1.5 units away in the direction the rider faces, must then be at health 0.8.
        Attack(Vector2.zero);
        Engine.Frames(2);
        Attack(null);
        Engine.RunFor(1f);
        Assert.Equal(0.8f, Health(prey), 4);
    }

    [Fact]
    public void TheHudsDismountButtonDismountsTheRiderAndItsEmoteButtonPlaysTheEmote()
    {
        StartSolo();
        Ride();
        MenuWorld.Press(Hud, "slots/dismountButton");
        Engine.RunFor(1f);
        Assert.False(Me.IsOnDino());
        MenuWorld.Press(Hud, "slots/emoteButton");
        // 0.3 seconds into the emote, movement is locked and the emote's particles play.
        Engine.RunFor(0.3f);
        Assert.True(Me.MovementLocked());
        Assert.True(Me.GetComponentInChildren<EmoteEffect>().GetComponent<ParticleSystem>().isPlaying);
    }
}
