/*
 * Exercises the menu scene's own game logic on top of the MenuWorld harness: profile creation on
 * first start, menu switching and the back key, and the stored counters for coins, upgrades,
 * earnable coins and XP. It also covers cloud autosave, sounds, the rate-us prompt, automatic
 * quality reduction and server-side settings. Most tests use StartReturning for a profile that is
 * already set up, while the first-start, autosave and rate-us tests use Start to control when a
 * session begins. Time advances only through Engine calls such as Frame, RunFor and frameStep, so
 * waits of a few seconds are deterministic.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu scene's jobs, from the start as the host runs it.</summary>
public class MenuTests
{
    /// <summary>
    /// On a new profile, the terms alert comes first, then the tutorial panels, and closing the
    /// panels opens the main menu.
    /// </summary>
    [Fact]
    public void FirstStartCreatesTheProfileShowsTheTutorialPanelsAndConnects()
    {
        // The out-of-range values written before startup are loaded as 5 and 0, so levels are
        // clamped to their range when the profile loads.
        MenuWorld.Start(() => { PlayerPrefs.SetInt("speedLevel", 9); PlayerPrefs.SetInt("armorLevel", -3); });
        // The terms come first; agreeing to them shows the tutorial panels.
        Assert.False(PlayerPrefs.HasKey("agreedToTOS"));
        Assert.True(Engine.RunUntil(() => MenuWorld.Logged("Alert: Welcome!: Please read our Terms of Service"), 50));
        Assert.False(MenuWorld.Get<GameObject>(TutorialPanels.Instance(), "panels").activeSelf);
        // One more frame records the agreement and the panels have not opened yet. The check below
        // runs only after going online.
        Engine.Frame();
        Assert.Equal(1, PlayerPrefs.GetInt("agreedToTOS"));
        MenuWorld.Online();

        // The new profile gets a 32-character hex friend id and a "Player" name with three digits.
        // The same id becomes the Photon user id.
        Assert.Matches("^[0-9a-f]{32}$", PlayerPrefs.GetString("friendId"));
        Assert.Matches("^Player [0-9]{3}$", PlayerPrefs.GetString("playerName"));
        Assert.Contains(PlayerPrefs.GetString("defaultHeadId"), new[] { "gary_head", "barbarian_head" });
        Assert.Equal(1, PlayerPrefs.GetInt("clothing_shirt_castaway"));
        Assert.Equal(1, PlayerPrefs.GetInt("clothing_pants_00"));
        // A new profile starts with 40 coins and 50 earnable coins.
        Assert.Equal((5, 0, 40, 50), (GameController.speedLevel, GameController.armorLevel, GameController.numCoins, GameController.earnableCoins));
        Assert.NotNull(GameController.playerStats);
        Assert.True(MenuWorld.Logged("DEVICE PERFORMANCE RATING: "));
        Assert.True(MenuWorld.Logged("Analytics: OpenedApplication {numOpens: 0, gameVersion: 0.1}"));
        Assert.Equal(PlayerPrefs.GetString("friendId"), PhotonNetwork.AuthValues.UserId);

        // A new player sees the tutorial panels; closing them opens the main menu.
        Assert.True(MenuWorld.Get<GameObject>(TutorialPanels.Instance(), "panels").activeSelf);
        // hasOpened stays false until the tutorial panels are closed, and that close opens the
        // start menu.
        Assert.False(MenuStart.hasOpened);
        MenuWorld.Press(TutorialPanels.Instance(), "panels/Close");
        Assert.Equal(MenuType.START, MenusManager.Instance().GetCurMenuType());
        Assert.True(MenuStart.hasOpened);
        Assert.Equal(PlayerPrefs.GetString("playerName"), MenuWorld.Get<Text>(MenuStart.Instance, "playerNameText").text);
        Assert.Empty(Engine.exceptions);
    }

    /// <summary>
    /// Covers menu switching, the lastMenu record, the back key choosing the back button with the
    /// highest priority, and closing all menus.
    /// </summary>
    [Fact]
    public void MenusSwitchAndTheBackKeyPressesTheHighestActiveBackButton()
    {
        MenuWorld.StartReturning();
        MenusManager menus = MenusManager.Instance();
        Menu character = menus.menus.First(m => m.menuType == MenuType.CHARACTER);
        Assert.True(MenuStart.Instance.gameObject.activeSelf);
        Assert.False(character.gameObject.activeSelf);

        MenuWorld.Press(MenuStart.Instance, "CharactersButton");
        Assert.True(character.gameObject.activeSelf);
        Assert.False(MenuStart.Instance.gameObject.activeSelf);
        // Opening the character menu from the start menu records START. Opening the character menu
        // again while it is open leaves that record unchanged.
        Assert.Equal(MenuType.START, MenusManager.lastMenu);
        menus.OpenMenu(MenuType.CHARACTER);
        Assert.Equal(MenuType.START, MenusManager.lastMenu);

        // Both back buttons active: the character menu's (priority 1) wins over QuitBack (0).
        MenuStart.Instance.gameObject.SetActive(true);
        Engine.KeyUp(KeyCode.Escape);
        Engine.Frame();
        Assert.Equal(MenuType.START, menus.GetCurMenuType());
        // Over the main menu, the matchmaking panel's back button closes it.
        MenuWorld.Press(MenuStart.Instance, "PlayButton");
        GameObject matchmaking = menus.transform.Find("matchmakingPanelObj").gameObject;
        Assert.True(matchmaking.activeSelf);
        // The first Escape closes only the matchmaking panel. The second Escape reaches the quit
        // back button, which logs the Android return call.
        Engine.KeyUp(KeyCode.Escape);
        Engine.Frame();
        Assert.False(matchmaking.activeSelf);
        Assert.False(MenuWorld.Logged("OnReturnButtonClicked"));
        Engine.KeyUp(KeyCode.Escape);
        Engine.Frame();
        Assert.True(MenuWorld.Logged("####################OnReturnButtonClicked1"));
        Assert.True(MenuWorld.Logged("Android com.unity3d.player.UnityPlayer: CallStatic onReturnButtonClicked()"));

        menus.CloseAllMenus();
        // With no menu open, the current type is COUNT, and the camera, light and arena are off.
        Assert.Equal(MenuType.COUNT, menus.GetCurMenuType());
        Assert.False(MenuWorld.Get<Camera>(menus, "menuCamera").enabled);
        Assert.False(menus.menuLight.activeSelf);
        Assert.False(MenuWorld.Get<GameObject>(MenuArena.Instance(), "arena").activeSelf);
        // A menu marked staysAwake keeps its own object active and hides only its first child.
        Assert.All(menus.menus, m => Assert.False((m.staysAwake ? m.transform.GetChild(0) : m.transform).gameObject.activeSelf));
        menus.OpenMenu(MenuType.FRIENDS);
        Assert.True(MenuWorld.Get<Camera>(menus, "menuCamera").enabled);
        // A menu opened from the closed state records COUNT as the previous menu.
        Assert.Equal(MenuType.COUNT, MenusManager.lastMenu);
    }

    /// <summary>
    /// Checks the tutorial flags and the counter, the toggle of the shadow distance, and that
    /// DidUpdateGameData reloads stored values.
    /// </summary>
    [Fact]
    public void TutorialFlagsAndTheShadowDistanceAreStored()
    {
        MenuWorld.StartReturning();
        Assert.False(GameController.HasDoneTutorial());
        GameController.SetDoneTutorial();
        Assert.True(GameController.HasDoneTutorial());
        GameController.IncrementMenuTutorialStatus();
        Assert.Equal(1, PlayerPrefs.GetInt("menuTutorialStatus"));

        float original = QualitySettings.shadowDistance;
        // true sets a shadow distance of 4, and false restores the value that was there before.
        GameController.SetShadowDistance(true);
        Assert.Equal(4f, QualitySettings.shadowDistance);
        GameController.SetShadowDistance(false);
        Assert.Equal(original, QualitySettings.shadowDistance);

        // Reloading after a data change reads the stored values again, unclamped, and refreshes the menu.
        PlayerPrefs.SetInt("speedLevel", 8);
        PlayerPrefs.SetInt("aimAssist", 1);
        PlayerPrefs.SetInt("numCoins", 77);
        // speedLevel 8 stays 8 on reload, even though 9 was clamped to 5 at first start.
        GameController.Instance.DidUpdateGameData();
        Assert.Equal((8, true), (GameController.speedLevel, GameController.aimAssist));
        Assert.Equal("77", MenuWorld.Get<Text>(CurrencyUI.Instance(), "coinsText").text);
    }

    [Fact]
    public void CoinsGemsUpgradesAndMatchesAreCountedAndStored()
    {
        MenuWorld.StartReturning();
        // Starting from 40 coins, +10 and then −5 leaves 45. Only the positive gain is added to
        // the coins mission, which ends at 10.
        GameController.GetCoins(10);
        GameController.GetCoins(-5);
        Assert.Equal(45, PlayerPrefs.GetInt("numCoins"));
        Assert.Equal(10, PlayerPrefs.GetInt("mission_COINS"));
        GameController.GetGems(3);
        GameController.UpgradeSpeed();
        GameController.UpgradeArmor();
        GameController.UpgradeAmmo();
        GameController.UpgradeCoinMult();
        GameController.IncrementMatchRun();
        // Each upgrade and the match counter goes up by one from 0.
        Assert.Equal(new[] { 3, 1, 1, 1, 1, 1 }, new[] { "numGems", "speedLevel", "armorLevel", "ammoLevel", "coinMultLevel", "matchesRun" }.Select(k => PlayerPrefs.GetInt(k)));
    }

    [Fact]
    public void EarnableCoinsFloorAtZeroAndAnEventResetsThemOnce()
    {
        MenuWorld.StartReturning();
        // From 50 earnable coins, −80 floors at 0 and the limit stays at 50. A later +20 raises
        // both, to 20 and 70.
        GameController.AddEarnableCoins(-80);
        Assert.Equal((0, 50), (GameController.earnableCoins, GameController.earnableCoinsLimit));
        GameController.AddEarnableCoins(20);
        Assert.Equal((20, 70), (PlayerPrefs.GetInt("earnableCoins"), PlayerPrefs.GetInt("earnableCoinsLimit")));

        // The first reset for event 7 sets 60 coins, and spending 10 leaves 50. A second reset
        // with the same id is ignored, so the coins stay at 50.
        GameController.ResetEarnableCoins(60, 7, false);
        GameController.AddEarnableCoins(-10);
        GameController.ResetEarnableCoins(60, 7, false);
        Assert.Equal((50, 60, 7), (GameController.earnableCoins, GameController.earnableCoinsLimit, PlayerPrefs.GetInt("earnableCoinsEventId")));

        // The same id as a custom event is another event; applied once, it is not applied again.
        GameController.ResetEarnableCoins(80, 7, true);
        Assert.Equal(80, GameController.earnableCoins);
        GameController.SetEarnableCoinsBonus(true);
        GameController.AddEarnableCoins(-5);
        GameController.ResetEarnableCoins(80, 7, true);
        Assert.Equal((75, true), (GameController.earnableCoins, GameController.IsEarnableCoinsBonusEnabled()));
    }

    /// <summary>
    /// Below the step table, 100 XP reaches level 1 and 205 reaches level 2. From level 17 at 9450,
    /// each level costs 2000, so level 19 needs 9450 + 2×2000 = 13450.
    /// </summary>
    [Fact]
    public void XpLevelsFollowTheStepTableThenTwoThousandALevel()
    {
        MenuWorld.StartReturning();
        Assert.Equal(new[] { 0, 0, 1, 1, 2, 17, 19 }, new[] { -5, 99, 100, 204, 205, 9450, 13595 }.Select(GameController.XpToLevel));
        Assert.Equal(new[] { 0, 205, 9450, 13450 }, new[] { 0, 2, 17, 19 }.Select(GameController.LevelToXp));
        // At 150 XP, progress in level 1 is (150−100)/(205−100) = 50/105. At 12450 XP, it is
        // (12450−11450)/2000 = 0.5.
        Assert.Equal(50f / 105f, GameController.ProgressToNextLevelNormalized(150), 4);
        Assert.Equal(0.5f, GameController.ProgressToNextLevelNormalized(12450), 4);
    }

    /// <summary>
    /// No cloud save is written before the menu has opened, even after 7 seconds. After the menu
    /// opens, and after a change followed by a loss of focus, the file is written within 3.5
    /// seconds.
    /// </summary>
    [Fact]
    public void ProgressIsSavedToTheCloudOnceTheMenuHasOpenedAndAfterEachChange()
    {
        MenuWorld.Start();
        // The save file sits under SavedGames, in a folder named after the current OS user.
        string save = Path.Combine(Application.persistentDataPath, "SavedGames", System.Environment.UserName, "cloudGameData");
        Engine.RunFor(7f);
        Assert.False(File.Exists(save));

        MenuWorld.Press(TutorialPanels.Instance(), "panels/Close");
        Engine.RunFor(3.5f);
        Assert.Contains("\"numCoins\":40", File.ReadAllText(save));

        GameController.GetCoins(5);
        // Losing focus after the coin change marks the cloud data dirty, which triggers the next
        // write.
        Engine.Focus(false);
        Assert.True(MenuWorld.Logged("SET CLOUD DATA DIRTY"));
        Engine.RunFor(3.5f);
        Assert.Contains("\"numCoins\":45", File.ReadAllText(save));
    }

    /// <summary>
    /// A one-shot sound ends within 1.5 seconds, while a loop still plays after 5 seconds until it
    /// is stopped. The menu music keeps playing when the menus reopen two seconds into its fade.
    /// </summary>
    [Fact]
    public void SoundsPlayOnceOrLoopAndMenusReopenedMidFadeKeepTheirMusic()
    {
        MenuWorld.StartReturning();
        AudioSource source2D = MenuWorld.Get<AudioSource>(FindSound(), "audioSource2D");
        SoundManager.PlaySound2D(GameSound.Menu_Forward);
        Assert.True(source2D.isPlaying);
        Engine.RunFor(1.5f);
        Assert.False(source2D.isPlaying);

        SoundManager.PlayLoop2D(GameSound.Menu_Coin_ChaChing, 0.5f);
        Engine.RunFor(5f);
        Assert.True(source2D.isPlaying);
        SoundManager.StopSound2D();
        Assert.False(source2D.isPlaying);

        // The menus, opened again while their music fades, keep it playing.
        AudioSource music = MenuWorld.Get<AudioSource>(FindSound(), "menuMusic");
        MenusManager.Instance().CloseAllMenus();
        Engine.RunFor(2f);
        MenusManager.Instance().OpenMenu(MenuType.START);
        Engine.RunFor(7f);
        Assert.True(music.isPlaying);
    }

    /// <summary>
    /// The first session shows no rating prompt. Each restart on the same data folder shows it, and
    /// "No" does not stop it from returning. "Yes" opens the game URL, and after that the prompt
    /// stays hidden.
    /// </summary>
    [Fact]
    public void TheRateUsPromptShowsFromTheSecondOpenUntilThePlayerRatesTheGame()
    {
        MenuWorld.StartReturning();
        GameObject prompt = MenuWorld.Get<GameObject>(Object.FindObjectOfType<RateUsPrompt>(), "prompt");
        Assert.False(prompt.activeSelf);
        foreach (string press in new[] { "No", "Yes" })
        {
            MenuWorld.Start(data: Application.persistentDataPath);
            prompt = MenuWorld.Get<GameObject>(Object.FindObjectOfType<RateUsPrompt>(), "prompt");
            Assert.True(prompt.activeSelf);
            MenuWorld.Press(prompt.transform, press);
            Assert.False(prompt.activeSelf);
        }
        // Only the "Yes" press opened a URL, so the list holds exactly one entry.
        Assert.Equal(GameController.GAME_URL, Engine.openedUrls.Single());
        Assert.True(MenuWorld.Logged("Analytics: RateUsResponse_Yes"));
        MenuWorld.Start(data: Application.persistentDataPath);
        Assert.False(MenuWorld.Get<GameObject>(Object.FindObjectOfType<RateUsPrompt>(), "prompt").activeSelf);
    }

    static SoundManager FindSound() { return GameObject.Find("SoundManager").GetComponent<SoundManager>(); }

    [Fact]
    public void QualityStepsDownWhileAMatchRunsSlowly()
    {
        MenuWorld.StartReturning();
        Assert.Equal(2, PlayerPrefs.GetInt("qualitySetting"));
        // A 0.1-second frame step runs at ten frames per second. The menu alone does not lower the
        // quality, but a match does, to Medium and then to setting 0.
        Engine.frameStep = 0.1f;
        Engine.RunFor(10f);
        Assert.Equal(2, PlayerPrefs.GetInt("qualitySetting"));

        LevelManager.LoadLevel(Level.BLITZ);
        Engine.RunFor(6f);
        Assert.True(MenuWorld.Logged("APPLYING QUALITY PRESET 'Medium'"));
        Assert.True(PerformanceCutoffObject.useLowQualityObjects);
        // At the Medium preset, low-quality objects are used, shadows are hard only and the shader
        // LOD is capped at 200.
        Assert.Equal((ShadowQuality.HardOnly, 200), (QualitySettings.shadows, Shader.globalMaximumLOD));
        Engine.RunFor(10f);
        Assert.Equal(0, PlayerPrefs.GetInt("qualitySetting"));
        Assert.Equal((ShadowQuality.Disable, 125), (QualitySettings.shadows, Shader.globalMaximumLOD));
    }

    /// <summary>
    /// Covers the support email link, the rate-us buttons, the localized info banner and the
    /// wording of the quit prompt.
    /// </summary>
    [Fact]
    public void SupportMailRateUsInfoBannerAndQuitPrompt()
    {
        MenuWorld.StartReturning();
        FindObj<Emailer>("Emailer").SendEmail();
        // Device fields are URL-escaped, with plus signs turned into %20 so that spaces appear as
        // %20 in the mail link.
        Assert.Equal("mailto:support@studio.example?subject=Support%20request&body=Please%20describe%20the%20problem%3A%0A%0ADevice%20Info%3A%0A"
            + WWW.EscapeURL(SystemInfo.deviceModel).Replace("+", "%20") + "%0A" + WWW.EscapeURL(SystemInfo.operatingSystem).Replace("+", "%20"), Engine.openedUrls.Last());

        RateUsPrompt rate = FindObj<RateUsPrompt>("RateUsPrompt");
        GameObject prompt = MenuWorld.Get<GameObject>(rate, "prompt");
        prompt.SetActive(true);
        // "No" closes the prompt without storing DidRateUs. "Yes" stores it and opens the game
        // URL.
        rate.PressedNo();
        Assert.False(prompt.activeSelf);
        Assert.False(PlayerPrefs.HasKey("DidRateUs"));
        prompt.SetActive(true);
        rate.PressedYes();
        Assert.False(prompt.activeSelf);
        Assert.Equal((1, GameController.GAME_URL), (PlayerPrefs.GetInt("DidRateUs"), Engine.openedUrls.Last()));
        Assert.True(MenuWorld.Logged("Analytics: RateUsResponse_Yes {gameVersion: 0.1}"));

        InfoAnimController.Instance().ShowLocalizedInfo("gr_79");
        Assert.Equal("Kills", MenuWorld.Get<Text>(InfoAnimController.Instance(), "text").text);
        Assert.True(MenuWorld.Get<Animation>(InfoAnimController.Instance(), "anim").isPlaying);

        GameController.SelectedGameType = GameType.Classic;
        LevelManager.LoadLevel(Level.BLITZ);
        Engine.Frame();
        // The quit prompt's text is chosen when the prompt becomes active. It is toggled off and
        // on after the game type changes to SOLO so that the text is refreshed.
        Text quit = MatchManager.Instance().transform.Find("QuitGamePrompt").GetComponent<Text>();
        quit.gameObject.SetActive(true);
        Assert.Equal("Quit this match?", quit.text);
        MatchManager.Instance().gameType = GameType.SOLO;
        quit.gameObject.SetActive(false);
        quit.gameObject.SetActive(true);
        Assert.Equal("Quit this match? Your progress in it will be lost.", quit.text);
    }

    static T FindObj<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

    /// <summary>
    /// The settings are changed at runtime and take effect when the start menu opens again. Squad
    /// is replaced by solo when team modes are not allowed.
    /// </summary>
    [Fact]
    public void ServerSettingsHideSharingAndPickSolosWithoutTeamModes()
    {
        MenuWorld.StartReturning();
        GameObject share = MenuStart.Instance.transform.Find("ShareButton").gameObject;
        Assert.True(share.activeSelf);
        ServerSideSettings.CurrentSettings().allowSharing = false;
        ServerSideSettings.CurrentSettings().allowTeamBasedModes = false;
        // Opening another menu and then START again makes the start menu reread the settings,
        // which hides the share button.
        MenusManager.Instance().OpenMenu(MenuType.CHARACTER);
        MenusManager.Instance().OpenMenu(MenuType.START);
        Assert.False(share.activeSelf);

        GameController.SelectedGameType = GameType.SQUAD;
        MenuWorld.Press(MenuStart.Instance, "PlayButton");
        Assert.Equal(GameType.SOLO, GameController.SelectedGameType);
        // The server settings cap BLITZ SQUAD at 16 players, matching the private-game room.
        Assert.Equal(16, ServerSideSettings.settings.MaxPlayers((int)Level.BLITZ, GameType.SQUAD));
    }
}
