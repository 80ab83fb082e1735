/*
 * Runs the menu flows that fetch from or post to the game's web hosts, answered here by a shared
 * StandInServers fixture that serves registered URLs. The tests cover cloud backup and restore
 * through the settings window, fetching the current timed event with its image, and the
 * cross-promotion button. Each test registers responses first and then starts the menu, because
 * the menu fetches during startup. It then steps frames until the results appear in PlayerPrefs,
 * in GameController statics or in private UI fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>The jobs that reach the game's web hosts, here the stand-in servers.</summary>
public class MenuServerTests : IClassFixture<StandInServers>
{
    /// <summary>
    /// xUnit creates this fixture once for the whole class and passes it to every test instance.
    /// </summary>
    readonly StandInServers servers;

    public MenuServerTests(StandInServers servers)
    {
        this.servers = servers;
        // Every test gets a new instance of this class, so clearing here means each test begins
        // with no URLs served.
        servers.Clear();
    }

    /// <summary>
    /// Reads the text of the result message that the cloud flows show.
    /// </summary>
    static string CloudMessage() { return MenuWorld.Get<Text>(GameController.Instance, "cloudMessageText").text; }

    /// <summary>A press on the settings window, which the main menu's Settings button opens.</summary>
    static void Press(string button)
    {
        MenuWorld.Press(MenuStart.Instance, "SettingsButton");
        MenuWorld.Press(MenusManager.Instance(), "SettingsMenu/" + button);
    }

    /// <summary>
    /// Presses Accept on the cloud prompt, then waits up to 200 steps for the result message to
    /// appear. It does not assert, so a caller checks the message text itself.
    /// </summary>
    static void Accept()
    {
        MenuWorld.Press(GameController.Instance, "cloudPrompt/Accept");
        Engine.RunUntil(() => MenuWorld.Get<GameObject>(GameController.Instance, "cloudMessage").activeSelf, 200);
    }

    /// <summary>
    /// Backs up a set of progress values and the friend list, wipes them, then restores them. It
    /// checks the values in PlayerPrefs, in the GameController statics and in the coin display.
    /// </summary>
    [Fact]
    public void ProgressBackedUpToDynamoDbIsRestoredAsItWas()
    {
        // The values are written before the menu starts, so they are already loaded when the
        // backup runs.
        MenuWorld.StartReturning(() =>
        {
            foreach (var (key, value) in new[] { ("ammoLevel", 1), ("armorLevel", 2), ("coinMultLevel", 3), ("speedLevel", 4), ("numCoins", 123), ("numGems", 7), ("highScore", 555), ("trophyUnlocked", 2) })
                PlayerPrefs.SetInt(key, value);
        });
        MenuWorld.Online();
        NetworkManagerWiz.Instance().AddFriend("erin");
        string friendId = PlayerPrefs.GetString("friendId");

        Press("BackupButton");
        Assert.Equal("Are you sure? This cannot be undone.", MenuWorld.Get<Text>(GameController.Instance, "cloudPromptText").text);
        // Cancel closes the confirmation without a backup, so the backup is pressed again before
        // it is accepted.
        MenuWorld.Press(GameController.Instance, "cloudPrompt/Cancel");
        Assert.False(MenuWorld.Get<GameObject>(GameController.Instance, "cloudPrompt").activeSelf);
        Press("BackupButton");
        Accept();
        Assert.Equal("Your progress was backed up.", CloudMessage());

        foreach (string key in new[] { "ammoLevel", "armorLevel", "coinMultLevel", "speedLevel", "numCoins", "numGems", "highScore", "trophyUnlocked" })
            PlayerPrefs.SetInt(key, 0);
        // Both the friendId and the friend list are changed before the restore, so the checks
        // below prove the restore brings them back.
        PlayerPrefs.SetString("friendId", "someone-else");
        NetworkManagerWiz.Instance().RemoveFriend("erin");
        Press("RestoreButton");
        Accept();
        Assert.Equal("Your progress was restored.", CloudMessage());
        Assert.Equal(new[] { 1, 2, 3, 4, 123, 7, 555, 2 }, new[] { "ammoLevel", "armorLevel", "coinMultLevel", "speedLevel", "numCoins", "numGems", "highScore", "trophyUnlocked" }.Select(k => PlayerPrefs.GetInt(k)));
        Assert.Equal((1, 4, 123, 2), (GameController.ammoLevel, GameController.speedLevel, GameController.numCoins, TrophiesManager.trophyUnlocked));
        Assert.Equal(friendId, PlayerPrefs.GetString("friendId"));
        Assert.True(NetworkManagerWiz.Instance().IsFriend("erin"));
        Assert.Equal("123", MenuWorld.Get<Text>(CurrencyUI.Instance(), "coinsText").text);
    }

    /// <summary>
    /// While sign-in is declined, the backup asks the player to sign in and then reports a failure.
    /// Once sign-in is allowed, the restore reports that no backup exists, because the fixture was
    /// cleared.
    /// </summary>
    [Fact]
    public void WithoutABackupOrASignInTheCloudPromptsSaySo()
    {
        MenuWorld.StartReturning(() => SignIn.declines = true);
        Engine.Frames(3);
        Press("BackupButton");
        Assert.Equal("Sign in to Google Play to back up your progress. Sign in now?", MenuWorld.Get<Text>(GameController.Instance, "cloudPromptText").text);
        Accept();
        Assert.Equal("Sign-in failed. Please try again.", CloudMessage());
        MenuWorld.Press(GameController.Instance, "cloudMessage/OK");
        Assert.False(MenuWorld.Get<GameObject>(GameController.Instance, "cloudMessage").activeSelf);

        SignIn.declines = false;
        Press("RestoreButton");
        Accept();
        // The restore needs two accepts here before its result message appears.
        Accept();
        Assert.Equal("No backup was found for this account.", CloudMessage());
    }

    /// <summary>
    /// Reads the private const eventsUrl through reflection and appends the event id and ".json".
    /// GetRawConstantValue works only because the field is a literal constant.
    /// </summary>
    static string EventUrl(int eventId)
    {
        return (string)typeof(EventManager).GetField("eventsUrl", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue() + eventId + ".json";
    }

    /// <summary>
    /// Builds a 33-byte buffer with a fixed header and writes the width and height into single
    /// bytes at indexes 19 and 23. Because of the byte cast, only sizes below 256 keep their value.
    /// </summary>
    static byte[] Png(int width, int height)
    {
        var png = new byte[33];
        new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
        png[19] = (byte)width;
        png[23] = (byte)height;
        return png;
    }

    /// <summary>
    /// Serves the file for the current six-hour event slot and its image, then checks the parsed
    /// event, the earnable coins, the scheduled notifications and the game type that quick match
    /// uses.
    /// </summary>
    [Fact]
    public void TheCurrentEventIsFetchedWithItsImageAndSetsTheEarnableCoins()
    {
        TimeSpan sinceStart = DateTime.UtcNow - new DateTime(2018, 7, 19, 5, 0, 0, DateTimeKind.Utc);
        // The slot number is the whole hours since a fixed UTC start, divided by 6 and truncated.
        // For example, 13.5 hours gives 2.25, which is slot 2.
        int eventId = (int)(sinceStart.TotalHours / 6);
        servers.Serve(EventUrl(eventId), Encoding.UTF8.GetBytes("{\"customImageUrl\":\"https://events.example/images/event.png\",\"map\":0,\"gameType\":1,\"maxCoins\":80}"));
        servers.Serve("https://events.example/images/event.png", Png(4, 2));

        MenuWorld.StartReturning();
        Assert.True(Engine.RunUntil(() => EventManager.Instance.currentEventInfo != null, 100));
        EventManager.EventInfo info = EventManager.Instance.currentEventInfo;
        // In the served file, gameType 1 and map 0 come back as DUO and BLITZ. A custom image URL
        // makes the event custom.
        Assert.Equal((eventId, GameType.DUO, Level.BLITZ, true), (info.eventId, info.gameType, info.map, info.IsCustomEvent()));
        // The loaded texture keeps the served width of 4 and has a mipmap bias of -0.5.
        Assert.Equal((4, -0.5f), (info.GetImage().width, info.GetImage().mipMapBias));
        // This is the time until the next slot starts. For slot 2 at 13.5 hours, it is 6 × 3 −
        // 13.5 = 4.5 hours. A minute of slack covers the time spent in the test.
        TimeSpan toNextSlot = TimeSpan.FromHours(6 * (eventId + 1)) - sinceStart;
        Assert.InRange(info.timeRemaining, toNextSlot - TimeSpan.FromMinutes(1), toNextSlot);

        // The event's maxCoins becomes the earnable coins, tagged with the event id.
        Assert.Equal((80, eventId), (GameController.earnableCoins, GameController.earnableCoinsEventId));
        Assert.Equal(1, PlayerPrefs.GetInt("currentEventIsCustom"));
        LocalNotification next = NPBinding.NotificationService.scheduled.Single(n => n.message == "A new event has started! Come and play.");
        // The new-event notification fires at about the next slot, with up to 1.5 minutes of extra
        // slack. Two notifications are scheduled in total.
        Assert.InRange(next.fireDate - DateTime.Now, toNextSlot - TimeSpan.FromMinutes(1), toNextSlot + TimeSpan.FromMinutes(1.5));
        Assert.Equal(2, NPBinding.NotificationService.scheduled.Count);

        // Quick match looks for a room of the event's game type.
        MenuWorld.Online();
        NetworkManagerWiz.Instance().JoinRandomGame();
        Assert.True(Engine.RunUntil(() => MatchManager.InGame(), 100));
        Assert.Equal(GameType.DUO, PhotonNetwork.room.customProperties["gameType"]);
    }

    /// <summary>
    /// With no file served, the callback receives null, the failure is logged and no current event
    /// is kept. An empty file served for the current slot also gives null.
    /// </summary>
    [Fact]
    public void AMissingOrEmptyEventFileGivesNoEvent()
    {
        MenuWorld.StartReturning();
        // got starts non-null, so a null afterwards proves that the callback actually ran.
        EventManager.EventInfo got = new EventManager.EventInfo();
        EventManager.Instance.FetchCurrentEventInfo(info => got = info);
        Engine.Frames(3);
        Assert.Null(got);
        Assert.True(MenuWorld.Logged("did not get the event json file at https://events.example/"));
        Assert.Null(EventManager.Instance.currentEventInfo);

        // An empty event file gives no event either.
        TimeSpan sinceStart = DateTime.UtcNow - new DateTime(2018, 7, 19, 5, 0, 0, DateTimeKind.Utc);
        servers.Serve(EventUrl((int)(sinceStart.TotalHours / 6)), new byte[0]);
        got = new EventManager.EventInfo();
        EventManager.Instance.FetchCurrentEventInfo(info => got = info);
        Engine.Frames(3);
        Assert.Null(got);
    }

    [Fact]
    public void TheCrossPromotionShowsFromTheSecondSessionUntilItsLinkIsOpened()
    {
        // Restarts the menu with a saved session count of 1 and the given link already marked as
        // pressed. It returns the promo button, searching inactive children too.
        Func<string, PromoButton> start = pressedLink =>
        {
            MenuWorld.StartReturning(() =>
            {
                PlayerPrefs.SetInt("numSessions", 1);
                PlayerPrefs.SetString("promoLink", pressedLink);
                PlayerPrefs.SetInt("promoPressed", 1);
            });
            return MenuStart.Instance.GetComponentInChildren<PromoButton>(true);
        };
        // The first start has nothing served, so the button removes itself. The Unity == check
        // reports true once the object has been destroyed.
        PromoButton promo = start("");
        Engine.Frames(3);
        Assert.True(promo == null);

        // Reads the query URLs from the component's fields and serves an 8×8 image and a
        // destination link.
        servers.Serve(new PromoButton().textureQueryUrl, Png(8, 8));
        servers.Serve(new PromoButton().destinationQueryUrl_and, Encoding.UTF8.GetBytes("https://promo.example/app"));
        // A new link is shown even though an older one was opened.
        promo = start("https://promo.example/old");
        Engine.Frames(3);
        Assert.True(promo.widget.activeSelf);
        Assert.True(promo.objectToTexture.GetComponent<Renderer>().enabled);
        Assert.True(promo.GetComponent<Animation>().isPlaying);
        // The fetched destination replaces the stored promoLink.
        Assert.Equal("https://promo.example/app", PlayerPrefs.GetString("promoLink"));
        Engine.RunFor(3f);
        // After three seconds the button is still present.
        Assert.False(promo == null);

        // A click opens the link, records it as pressed and destroys the button within a frame.
        promo.GetComponent<Button>().onClick.Invoke();
        Engine.Frame();
        Assert.True(promo == null);
        Assert.Equal(("https://promo.example/app", 1), (Engine.openedUrls.Last(), PlayerPrefs.GetInt("promoPressed")));

        // With the served link already pressed, the next start shows no button.
        promo = start("https://promo.example/app");
        Engine.Frames(3);
        Assert.True(promo == null);
    }
}
