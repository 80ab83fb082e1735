/*
 * Drives whole matches through MatchWorld, then reads the match-over menu's text fields, the
 * GameController statistics and PlayerPrefs keys to check what ending a match records. Most tests
 * reach the results through Win, which starts a solo match, gears the local player and lets the
 * zone kill the only opponent. Others call Populate directly with a rank and a player count.
 * ClearDonePopulate comes before each Populate that must record again; the offline test shows a
 * second Populate without it recording nothing.
 */
using System;
using System.Linq;
using AppAdvisory.social;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>The end of a match: results, coins, trophies, play again, the snapshot and sharing it.</summary>
public class MatchOverTests
{
    static NetworkedPlayer Me { get { return MatchWorld.Me; } }

    /// <summary>
    /// Resolved through Instance() on every use, so the tests read whichever menu is current,
    /// including after a new match.
    /// </summary>
    static MenuMatchOverMP Menu { get { return MenuMatchOverMP.Instance(); } }

    /// <summary>
    /// Reads the text of a UI Text field of the menu by its field name, through MenuWorld.Get.
    /// </summary>
    static string Text(string field) { return MenuWorld.Get<Text>(Menu, field).text; }

    /// <summary>
    /// A solo match of two that the local player wins, geared with a rare heavy gun and rare body armour
    /// beside its common melee weapon (gear 60 of 270), the other player killed by nobody (as by the zone);
    /// run until the results are open.
    /// </summary>
    static void Win(Action before = null)
    {
        // before runs ahead of the menu, so preferences it sets, such as a preset high score, are
        // in place when the match is scored.
        MatchWorld.StartSolo(before);
        Me.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetWeaponDescriptor(Rarity.RARE, Weapon.Type.HEAVY), false);
        string armour = PrefabFactory.Instance.RandomArmorPrefabId(Rarity.RARE, Clothing.Type.BODY_ARMOR, true, false);
        Me.photonView.RPC("EquipClothingWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetClothingDescriptor(armour));
        // A null killer sends ReportBoundsDeath rather than ReportKill, so the local player wins
        // with no kill, and the kill count reads 0.
        MatchWorld.Dies(MatchWorld.AddPlayer(Me.transform.position + Vector3.right * 5f), null);
        // Three and a half seconds let the match end and the results menu open, as the assert
        // below requires.
        Engine.RunFor(3.5f);
        Assert.Equal(MenuType.MP_MATCH_OVER, MenusManager.Instance().GetCurMenuType());
    }

    [Fact]
    public void AWonMatchIsScoredAndRecordedAndItsCoinsReachTheBalanceWhenTheResultsClose()
    {
        Win();
        Assert.Equal("1/2", Text("rankValueText"));
        Assert.Equal("Rank: 1st", Text("rankTitle"));
        Assert.Equal("0", Text("killCountValueText"));
        Assert.Equal("23%", Text("gearValueText"));
        Assert.EndsWith(": 111", Text("scoreValueText"));
        Assert.Equal("21", Text("coinsValueText"));
        // Earnable coins stand at 50 when nothing is paid (the never-spawned test leaves them
        // there), so paying 21 leaves 29.
        Assert.Equal(29, GameController.earnableCoins);
        // Online first places and kills stay at 0 while matches becomes 1.
        Assert.Equal(new[] { 0, 0, 1 }, new[] { GameController.playerStats.onlineFirstPlaces, GameController.playerStats.onlineKills, GameController.playerStats.onlineMatches });
        Assert.Contains("\"onlineMatches\":1", PlayerPrefs.GetString("playerStats"));
        // The missions take one online win, the gear score of 60 and the match score of 111 as XP.
        Assert.Equal(new[] { 1, 60, 111 }, new[] { "WIN_ONLINE", "GEAR_SCORE", "XP" }.Select(g => PlayerPrefs.GetInt("mission_" + g)));
        Assert.Equal(111, PlayerPrefs.GetInt("highScore"));
        Assert.Equal(111, LeaderboardManager.bestScore);
        Assert.True(MenuWorld.Logged("Analytics: FinishedMatch {matchNum: 0, coins: 21"));
        Assert.Equal(1, GameController.matchesRun);

        // Clearing the done flag and populating again must neither change the high score nor take
        // earnable coins a second time.
        Menu.ClearDonePopulate();
        Menu.Populate(1, 2);
        Assert.Equal(111, PlayerPrefs.GetInt("highScore"));
        Assert.Equal(29, GameController.earnableCoins);

        int coins = GameController.numCoins;
        // Coins reach the balance only on Continue; the balance and its saved copy both grow by
        // the 21 shown.
        MenuWorld.Press(Menu, "content/dmAnimator/continueButtons/Continue");
        Assert.Equal(MenuType.START, MenusManager.Instance().GetCurMenuType());
        Assert.Equal(coins + 21, GameController.numCoins);
        Assert.Equal(coins + 21, PlayerPrefs.GetInt("numCoins"));
        // Opening other menus afterwards must not pay the coins again.
        MenusManager.Instance().OpenMenu(MenuType.CHARACTER);
        MenusManager.Instance().OpenMenu(MenuType.START);
        Assert.Equal(coins + 21, GameController.numCoins);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ARewardedAdTriplesTheCoins()
    {
        Win();
        int coins = GameController.numCoins;
        // A few frames after the ad, the 21 coins are tripled to 63 and that is the amount paid on
        // Continue.
        MenuWorld.Press(Menu, "content/dmAnimator/rewardedAdButton/WatchAd");
        Engine.Frames(3);
        Assert.True(MenuWorld.Logged("Analytics: WatchedRewardedAd_DM"));
        Assert.Equal("63", Text("coinsValueText"));
        MenuWorld.Press(Menu, "content/dmAnimator/continueButtons/Continue");
        Assert.Equal(coins + 63, GameController.numCoins);
    }

    [Fact]
    public void XPThatReachesTheNextTrophyShowsItAndItsPrizeIsPaid()
    {
        // With the high score preset to 400 before the menu, this win unlocks the first trophy,
        // whose label reads 500.
        Win(() => PlayerPrefs.SetInt("highScore", 400));
        Assert.Equal(1, TrophiesManager.trophyUnlocked);
        Assert.Equal(1, PlayerPrefs.GetInt("trophyUnlocked"));
        Assert.Equal("500", Text("trophyKills"));
        GameObject[] trophies = MenuWorld.Get<GameObject[]>(Menu, "trophies");
        // Only the second trophy image is active, in step with trophyUnlocked being 1.
        Assert.Equal(new[] { false, true, false }, trophies.Take(3).Select(t => t.activeSelf));
        // The next target is 1500, and submitting 10 more XP returns false, so no further trophy
        // unlocks.
        Assert.Equal(1500, TrophiesManager.Instance().GetCurrentTargetXP());
        Assert.False(TrophiesManager.Instance().SubmitXP(10));

        int coins = GameController.numCoins;
        MenuWorld.Press(Menu, "content/dmAnimator/trophy/TrophyPrize");
        MenuWorld.Press(Menu, "content/dmAnimator/continueButtons/Continue");
        // Claiming the prize before Continue adds 50 coins on top of the match's 21.
        Assert.Equal(coins + 21 + 50, GameController.numCoins);
    }

    [Fact]
    public void PlayingAgainClearsTheRagdollsAndTheNextMatchIsScoredToo()
    {
        // The local player dies to the other's shot, so it ranks 2 of 2 and gets a score of 5 and
        // 5 coins.
        MatchWorld.StartSolo();
        NetworkedPlayer other = MatchWorld.AddPlayer(Me.transform.position + Vector3.right * 5f);
        MatchWorld.Hit(Me, 2f, other);
        Engine.RunFor(6.5f);
        Assert.Equal(MenuType.MP_MATCH_OVER, MenusManager.Instance().GetCurMenuType());
        Assert.Equal("2/2", Text("rankValueText"));
        Assert.EndsWith(": 5", Text("scoreValueText"));
        Assert.Equal("5", Text("coinsValueText"));
        MatchManager match = MatchWorld.Match;
        // The death leaves a Ragdoll child under the match object; Play Again must destroy it.
        GameObject ragdoll = match.transform.Find("Ragdoll").gameObject;

        MenuWorld.Press(Menu, "content/dmAnimator/continueButtons/PlayAgain");
        Engine.Frame();
        // One frame after Play Again the old match object still exists, but its ragdoll is gone;
        // Unity's == null is true for a destroyed object.
        Assert.Same(match, MatchWorld.Match);
        Assert.True(ragdoll == null);
        // The new match is ready once MatchManager.Instance() differs from the old one and the
        // local player is alive.
        Assert.True(Engine.RunUntil(() => MatchWorld.Match != match && Me != null && Me.IsAlive(), 2000));
        NetworkedPlayer next = MatchWorld.AddPlayer(Me.transform.position + Vector3.right * 5f);
        MatchWorld.Dies(next, Me);
        Engine.Frame();
        Assert.Equal("1/2", Text("rankValueText"));
        // The winning kill is reported after the death that ended the match, and still counts.
        Assert.Equal(1, GameController.playerStats.onlineKills);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheBestResultIsPicturedAndSharedFromTheResults()
    {
        Win();
        // A further second passes before the snapshot fields are checked.
        Engine.RunFor(1f);
        Assert.Equal(1, HighScoreSnapshot.highestRank);
        Assert.Contains("\"rank\":1,", PlayerPrefs.GetString("highScoreInfo"));
        Animator picture = MenuWorld.Get<Animator>(Menu, "pictureButton");
        Assert.True(picture.gameObject.activeSelf);
        // The picture button is active and playing its appear animation, with the photo texture
        // set.
        Assert.True(picture.GetCurrentAnimatorStateInfo(0).IsName("pictureButton_appear"));
        MeshRenderer photo = picture.GetComponentInChildren<MeshRenderer>(true);
        Assert.True(photo.gameObject.activeSelf);
        Assert.NotNull(photo.material.mainTexture);
        Body body = HighScoreSnapshot.Instance().GetComponentInChildren<Body>(true);
        // The snapshot body sits on its own layer and carries exactly one weapon, the heavy gun
        // Win equipped.
        Assert.Equal(LayerMask.NameToLayer("HighScoreSnapshot"), body.gameObject.layer);
        Assert.Equal(Weapon.Type.HEAVY, body.GetComponentsInChildren<Weapon>(true).Single().descriptor.type);

        MenuWorld.Press(picture, "Share");
        // The share text names the rank and carries the image; the saved share count rises two
        // frames later.
        Assert.Contains(" 1st ", NPBinding.Sharing.lastShown.Text);
        Assert.NotNull(NPBinding.Sharing.lastShown.image);
        Engine.Frames(2);
        Assert.Equal(1, PlayerPrefs.GetInt("numShares"));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void FiveSharesUnlockTheirCharacter()
    {
        // Returns to the menu without a match and opens the character menu's shares window by
        // hand.
        MenuWorld.StartReturning();
        Engine.RunFor(3f);
        GameObject window = MenusManager.Instance().transform.Find("CharacterMenu/CharacterSelectButtons/sharesWindow").gameObject;
        window.SetActive(true);
        for (int i = 1; i <= 5; i++)
        {
            // The head stays locked before each of the five presses and unlocks only after the
            // fifth, when the window closes and the confirmation shows gr_1.
            Assert.Equal(0, PlayerPrefs.GetInt("female_head_02"));
            MenuWorld.Press(MenusManager.Instance(), "StartMenu/ShareButton");
            Assert.StartsWith("Check out my character!  https://play.google.com/store/apps/details?id=", NPBinding.Sharing.lastShown.Text);
            Engine.Frames(2);
            // Two frames after each share, the window's counter shows the number of shares so far.
            Assert.Equal(i.ToString(), window.GetComponentInChildren<SharesCount>(true).GetComponentInChildren<Text>(true).text);
        }
        Assert.Equal(1, PlayerPrefs.GetInt("female_head_02"));
        Assert.False(window.activeSelf);
        Assert.Equal(Localizer.String("gr_1"), MenuWorld.Get<Text>(ConfirmationWindow.Instance(), "text").text);
    }

    [Fact]
    public void NothingIsSharedWhenTheServerDisallowsSharing()
    {
        MenuWorld.StartReturning();
        Engine.RunFor(3f);
        // With sharing turned off in the server settings, Share shows nothing and lastShown stays
        // null.
        ServerSideSettings.CurrentSettings().allowSharing = false;
        ShareSnapshot.Instance().Share();
        Assert.Null(NPBinding.Sharing.lastShown);
    }

    [Fact]
    public void OfflineTheDifficultyWeighsTheKillsTheScoreIsHalvedAndWinsCountOnlyAgainstSomeone()
    {
        MatchWorld.StartOffline(Difficulty.HARD);
        ScoreboardEntry mine;
        Assert.True(MatchWorld.Match.MyScore(out mine));
        // Two kills at HARD, ranked 2 of 5, give a score of 76 and 7 coins, and the kills label
        // carries the gr_166 text.
        mine.kills = 2;
        Menu.Populate(2, 5);
        Assert.Contains(Localizer.String("gr_166", true), Text("killsLabelText"));
        Assert.EndsWith(": 76", Text("scoreValueText"));
        Assert.Equal("7", Text("coinsValueText"));
        Assert.Equal(new[] { 1, 2, 0 }, new[] { GameController.playerStats.offlineMatches, GameController.playerStats.offlineKills, GameController.playerStats.offlineHardWins });
        Assert.Equal(0, GameController.playerStats.onlineMatches);
        // A second Populate without ClearDonePopulate records nothing, so offline matches stay at
        // 1.
        Menu.Populate(2, 5);
        Assert.Equal(1, GameController.playerStats.offlineMatches);

        GameController.difficulty = Difficulty.EASY;
        Menu.ClearDonePopulate();
        // At EASY, rank 1 of 5 scores 63 with 16 coins and counts as an easy win and its mission.
        Menu.Populate(1, 5);
        Assert.EndsWith(": 63", Text("scoreValueText"));
        Assert.Equal("16", Text("coinsValueText"));
        Assert.Equal(1, GameController.playerStats.offlineEasyWins);
        Assert.Equal(1, PlayerPrefs.GetInt("mission_WIN_EASY"));

        GameController.difficulty = Difficulty.PRO;
        mine.kills = 0;
        Menu.ClearDonePopulate();
        // At PRO, first place in a match of one scores 5 and is not a win, so neither the pro win
        // nor its mission is counted.
        Menu.Populate(1, 1);
        Assert.EndsWith(": 5", Text("scoreValueText"));
        Assert.Equal(0, GameController.playerStats.offlineProWins);
        Assert.Equal(0, PlayerPrefs.GetInt("mission_WIN_PRO"));
    }

    [Fact]
    public void CoinsAreCappedByWhatIsLeftToEarnAndFlatInARMode()
    {
        MatchWorld.StartSolo();
        // Leaves exactly 3 earnable coins, so a rank 1 result pays 3 and leaves none.
        GameController.AddEarnableCoins(3 - GameController.earnableCoins);
        Menu.Populate(1, 4);
        Assert.Equal("3", Text("coinsValueText"));
        Assert.Equal(0, GameController.earnableCoins);

        // In AR mode, with 50 earnable added back, rank 2 of 4 pays a flat 5 and shows the gr_456
        // result text; the finally resets the static flag so other tests run outside AR.
        GameController.AddEarnableCoins(50);
        ArMatchManager.inArMode = true;
        try
        {
            Menu.ClearDonePopulate();
            Menu.Populate(2, 4);
            Assert.Equal("5", Text("coinsValueText"));
            Assert.Equal(Localizer.String("gr_456"), Text("resultText_AR"));
        }
        finally { ArMatchManager.inArMode = false; }
    }

    [Fact]
    public void APickedUpHealthPackProgressesItsMission()
    {
        MatchWorld.StartSolo();
        // A single health pickup counts the EQUIP_HEALTH mission once.
        Me.photonView.RPC("GiveHealthPickup", PhotonTargets.All, 7);
        Assert.Equal(1, PlayerPrefs.GetInt("mission_EQUIP_HEALTH"));
    }

    [Fact]
    public void APlayerWhoNeverSpawnedGetsNoScoreCoinsNorStats()
    {
        MenuWorld.StartReturning();
        MenuWorld.Online();
        NetworkManagerWiz.Instance().JoinRandomGame();
        Assert.True(Engine.RunUntil(() => Me != null && MatchWorld.Match != null, 500));
        Assert.False(Me.hasSpawned);
        // The player joined but never spawned: the results show dashes and 0 coins, earnable stays
        // at 50, and no match or high score is recorded.
        Menu.Populate(3, 4);
        Assert.Equal(new[] { "--", "--", "0" }, new[] { Text("killCountValueText"), Text("gearValueText"), Text("coinsValueText") });
        Assert.EndsWith(": --", Text("scoreValueText"));
        Assert.Equal(50, GameController.earnableCoins);
        Assert.Equal(0, GameController.playerStats.onlineMatches);
        Assert.Equal(0, PlayerPrefs.GetInt("highScore"));
    }

    [Fact]
    public void TheTutorialHasNoResults()
    {
        MatchWorld.StartTutorial();
        // A tutorial leaves the rank text empty and records no high score.
        Menu.Populate(1, 1);
        Assert.Equal("", Text("rankValueText"));
        Assert.Equal(0, PlayerPrefs.GetInt("highScore"));
    }
}
