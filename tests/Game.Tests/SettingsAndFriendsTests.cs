/*
 * Starts the menu scene as a returning player and drives the settings window and the friends menu
 * by invoking button clicks, with StandInServers shared across the class as a fixture. Settings
 * toggles are checked through their checkmarks and PlayerPrefs, and checked again after the engine
 * quits and reloads the menu from the same data folder. The addresses the links open are read from
 * the engine's list of opened URLs. The friends test connects a second chat client in the same
 * process, which messages the local player and updates its status.
 */
using System.Linq;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>The settings window and the friends menu, their buttons pressed as a user presses them in the menu the host builds.</summary>
public class SettingsAndFriendsTests : IClassFixture<StandInServers>
{
    static Transform OpenSettings()
    {
        // The button is on the start menu, and the settings window must be active once it is
        // pressed.
        MenuWorld.Press(MenusManager.Instance(), "StartMenu/SettingsButton");
        Transform settings = MenusManager.Instance().transform.Find("SettingsMenu");
        Assert.True(settings.gameObject.activeSelf);
        return settings;
    }

    static (bool, bool) Checked(Transform settings)
    {
        // The pair is ordered as invites first, then aim assist.
        return (settings.Find("InvitesToggle/Checkmark").gameObject.activeSelf, settings.Find("AimAssistToggle/Checkmark").gameObject.activeSelf);
    }

    [Fact]
    public void TheSettingsTogglesFlipShowTheirValueAndAreKeptAfterARestart()
    {
        MenuWorld.StartReturning();
        Transform settings = OpenSettings();
        // The defaults on this device are invites off and aim assist on.
        Assert.Equal((false, true), Checked(settings));
        MenuWorld.Press(settings, "InvitesToggle");
        MenuWorld.Press(settings, "AimAssistToggle");
        Assert.Equal((true, false), Checked(settings));
        Assert.Equal((1, 0), (PlayerPrefs.GetInt("gameInvites"), PlayerPrefs.GetInt("aimAssist")));

        // The back key closes the window rather than the game.
        Engine.KeyUp(KeyCode.Escape);
        Engine.Frame();
        Assert.False(settings.gameObject.activeSelf);
        Assert.False(MenuWorld.Logged("OnReturnButtonClicked"));

        // The player quits and starts the game again.
        Engine.Quit();
        Engine.Reset(Application.persistentDataPath);
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Menu);
        Engine.Frame();
        Assert.Equal((true, false), Checked(OpenSettings()));
        // GameController's static values are read back from the saved preferences as well.
        Assert.Equal((true, false), (GameController.gameInvites, GameController.aimAssist));
    }

    [Fact]
    public void TheSupportMailAndEachSocialLinkOpenTheirAddresses()
    {
        MenuWorld.StartReturning();
        Transform settings = OpenSettings();
        foreach (string link in new[] { "Support", "Twitter", "Youtube", "Discord", "Reddit", "Instagram", "Facebook" })
            MenuWorld.Press(settings, link + "Button");
        // A short run lets the queued opens happen. Index [^7] is the first of the seven, the mail
        // link, and the last six are the social pages in button order.
        Engine.RunFor(0.1f);
        Assert.StartsWith("mailto:support@studio.example?subject=Support%20request&body=", Engine.openedUrls[^7]);
        Assert.Equal(new[] { "https://twitter.com/example_studio", "https://www.youtube.com/channel/example_studio", "https://discord.gg/example_studio",
            "https://www.reddit.com/r/example_studio/", "https://www.instagram.com/example_studio/", "https://www.facebook.com/100000000000000" }, Engine.openedUrls.TakeLast(6));
    }

    static string[] Entries(Transform friends)
    {
        // Returns every entry's text in hierarchy order.
        return friends.Find("entryParent").GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
    }

    [Fact]
    public void TheFriendsMenuListsAFriendAddedOverChatWithTheirStatusInvitesAndJoinsTheirGame()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        MenusManager menus = MenusManager.Instance();
        MenuWorld.Press(MenuStart.Instance, "FriendsButton");
        Transform friends = menus.transform.Find("FriendsMenu");
        Assert.Empty(Entries(friends));

        // This chat client announces itself with a private message to the player's saved friendId.
        // The FriendStatus JSON carries the same game version as the local client.
        var bob = new Friend("bob");
        var status = new NetworkManagerWiz.FriendStatus(true, "bob", "Bob", NetworkManagerWiz.Instance().GameVersion());
        bob.client.SendPrivateMessage(PlayerPrefs.GetString("friendId"), JsonUtility.ToJson(status));
        Engine.Frames(2);
        Assert.Equal(new[] { "Bob: Online" }, Entries(friends));

        MenuWorld.Press(friends, "InviteButton");
        // The shared invite link carries the player's own friendId.
        Assert.Contains("friendId=" + PlayerPrefs.GetString("friendId"), NPBinding.Sharing.lastShown.URL);

        // Bob in a game that can be joined: his entry says so, and the join prompt offers it.
        Engine.RunFor(6f);
        status.joinable = true;
        status.roomName = "ROOM42";
        // From here the status reaches the menu through a chat status update instead of a private
        // message.
        bob.client.SetOnlineStatus(ChatUserStatus.Online, JsonUtility.ToJson(status));
        Engine.Frames(2);
        Assert.Equal(new[] { "Bob: In a game" }, Entries(friends));
        Transform prompt = JoinGamePromptController.Instance().transform.Find("prompt");
        // Close hides the prompt. Sending the same status again brings the prompt back, so Join
        // can be pressed.
        MenuWorld.Press(prompt, "Close");
        Assert.False(prompt.gameObject.activeSelf);
        bob.client.SetOnlineStatus(ChatUserStatus.Online, JsonUtility.ToJson(status));
        Engine.Frames(2);
        MenuWorld.Press(prompt, "Join");
        Assert.False(prompt.gameObject.activeSelf);
        // Join logs the room it tries. In this run the attempt ends with the join-fail prompt
        // within the run limit.
        Assert.True(Engine.RunUntil(() => MenuWorld.Get<GameObject>(ConnectionOverlay.Instance(), "joinFriendFailPrompt").activeSelf, 100));
        Assert.True(MenuWorld.Logged("JOINING GAME ROOM42"));
        Assert.Empty(Engine.exceptions);
    }
}
