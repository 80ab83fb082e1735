/*
 * Tests the character menu from the menu scene. OpenCharacterMenu restarts the menu with a setup
 * callback that sets PlayerPrefs first, opens the CHARACTER menu and returns its transform. The
 * tests then press named buttons through MenuWorld and read private UI fields by name with the
 * Shown and Active helpers. Each path, whether gems, rewarded videos, shares, a follow window, a
 * paid pack or a clothing item, is judged through Head.Create(id).IsUnlocked(), PlayerPrefs and
 * the buttons left showing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>The character menu's jobs, from the menu scene as the host builds it.</summary>
public class CharacterMenuTests
{
    static Transform OpenCharacterMenu(string selectedHead)
    {
        // Marking the tutorial done keeps a character choice in these tests from leaving for the
        // intro scene, as the first test does.
        MenuWorld.StartReturning(() => { PlayerPrefs.SetString("selectedHead", selectedHead); PlayerPrefs.SetInt("didTutorial", 1); });
        MenusManager.Instance().OpenMenu(MenuType.CHARACTER);
        // One frame lets the opened menu build before its transform is used.
        Engine.Frame();
        return MenuCharacter.Instance().transform;
    }

    static CharacterSelectButtons Buttons(Transform menu) { return menu.GetComponentInChildren<CharacterSelectButtons>(); }

    static string Shown(CharacterSelectButtons select, string field, int i = -1)
    {
        // A negative index reads a single Text field. Otherwise element i of a Text[] field is
        // read.
        if (i < 0) return MenuWorld.Get<Text>(select, field).text;
        return MenuWorld.Get<Text[]>(select, field)[i].text;
    }

    static bool Active(object owner, string field, int i = -1)
    {
        // Uses the same field scheme as Shown, but reports the object's own activeSelf, not
        // whether it shows in the hierarchy.
        return i < 0 ? MenuWorld.Get<GameObject>(owner, field).activeSelf : MenuWorld.Get<GameObject[]>(owner, field)[i].activeSelf;
    }

    static CharacterPanelEntry[] OpenCharacterList(Transform menu)
    {
        MenuWorld.Press(menu, "CharactersButton");
        CharacterPanel panel = menu.GetComponentInChildren<CharacterPanel>();
        // The list builds over several frames behind loadingCover. The extra frame after the cover
        // hides lets the entries settle before they are collected.
        Assert.True(Engine.RunUntil(() => !Active(panel, "loadingCover"), 100));
        Engine.Frame();
        return panel.GetComponentsInChildren<CharacterPanelEntry>();
    }

    [Fact]
    public void ThePickerListsEveryHeadRefusesALockedOneAndStoresTheChoice()
    {
        // Here the tutorial flag is left unset, so choosing a character later leads to the intro
        // scene.
        MenuWorld.StartReturning(() => PlayerPrefs.SetString("selectedHead", "gary_head"));
        MenuWorld.Online();
        MenuWorld.Press(MenuStart.Instance, "CharactersButton");
        Transform menu = MenuCharacter.Instance().transform;
        CharacterPanelEntry[] entries = OpenCharacterList(menu);
        // There is one entry per catalogue head, in catalogue order.
        Assert.Equal(PrefabFactory.Instance.headEntries.Select(h => h.id), entries.Select(e => MenuWorld.Get<string>(e, "id")));
        CharacterPanelEntry Entry(string id) => entries.First(e => MenuWorld.Get<string>(e, "id") == id);
        // male_head_01 is locked and female_head_01 is not. The stored gary_head shows its
        // selected image and its head's shootingHead object.
        Assert.True(Active(Entry("male_head_01"), "lockObject"));
        Assert.False(Active(Entry("female_head_01"), "lockObject"));
        Assert.True(Active(Entry("gary_head"), "selectedImage"));
        Assert.True(Entry("gary_head").GetComponentInChildren<Head>().transform.Find("shootingHead").gameObject.activeSelf);

        // Clicking a locked head only shows the unlock hint. The stored choice stays gary_head.
        Entry("male_head_01").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Open Costume Boxes to unlock", MenuWorld.Get<Text>(InfoAnimController.Instance(), "text").text);
        Assert.Equal("gary_head", PlayerPrefs.GetString("selectedHead"));

        // A player who never played the tutorial is taken there once a character is chosen.
        Entry("female_head_01").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("female_head_01", PlayerPrefs.GetString("selectedHead"));
        Engine.Frame();
        Assert.Equal("female_head_01", SoldierStand.Instance().GetComponentInChildren<Head>().id);
        // After an unlocked pick the panel closes and the stand shows the new head. The tutorial
        // counts as done, and the intro scene loads within 200 steps.
        Assert.False(menu.GetComponentInChildren<CharacterPanel>(true).gameObject.activeSelf);
        Assert.True(GameController.HasDoneTutorial());
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == Level.INTRO.ToString(), 200));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ClosingTheListWhileItIsBuiltLeavesNoEntriesBehind()
    {
        Transform menu = OpenCharacterMenu("gary_head");
        MenuWorld.Press(menu, "CharactersButton");
        CharacterPanel panel = menu.GetComponentInChildren<CharacterPanel>();
        Engine.Frame();
        // Hiding the panel one frame after opening interrupts the build. Reopening must still give
        // exactly one entry per head, with nothing duplicated from the first attempt.
        panel.gameObject.SetActive(false);
        Engine.Frame();
        Assert.Equal(PrefabFactory.Instance.headEntries.Length, OpenCharacterList(menu).Length);
    }

    [Fact]
    public void TheWheelTurnsToALockedCharacterWhoseGemsUnlockItOrOpenTheStore()
    {
        Transform menu = OpenCharacterMenu("male_head_00");
        CharacterSelectButtons select = Buttons(menu);
        // The name is shown padded with four spaces on each side.
        Assert.Equal("    Male 1    ", Shown(select, "nameText"));
        Assert.True(Active(select, "battleButton"));

        // Next turns to male_head_01, which is locked. Battle hides, slot 0 asks 50 gems with its
        // gem image, and slot 1 hides.
        MenuWorld.Press(menu, "Next");
        Assert.Equal("    Male 2    ", Shown(select, "nameText"));
        Assert.False(Active(select, "battleButton"));
        Assert.Equal("50", Shown(select, "buttonTexts", 0));
        Assert.True(Active(select, "gemImages", 0));
        Assert.False(Active(select, "buttons", 1));
        Engine.RunFor(1f);
        // After a second the wheel sits at -90 degrees about y, within one degree.
        Assert.Equal(-90f, Mathf.DeltaAngle(0f, CharacterWheel.Instance.transform.localEulerAngles.y), 1);

        // Pressing with too few gems opens the store canvas and leaves the head locked.
        MenuWorld.Press(select.transform, "button0");
        Assert.True(MenuWorld.Get<GameObject>(Purchaser.Instance(), "canvas").activeSelf);
        Assert.False(Head.Create("male_head_01").IsUnlocked());

        // Adding 60 gems and paying 50 leaves the balance at 10, so the balance must have been 0
        // before. Once unlocked, the price button hides and battle shows.
        GameController.GetGems(60);
        MenuWorld.Press(select.transform, "button0");
        Assert.True(Head.Create("male_head_01").IsUnlocked());
        Assert.Equal(10, PlayerPrefs.GetInt("numGems"));
        Assert.True(Active(select, "battleButton"));
        Assert.False(Active(select, "buttons", 0));

        // Battle goes back to the main menu's matchmaking.
        MenuWorld.Press(select.transform, "battleButton");
        Assert.True(MenuStart.Instance.gameObject.activeSelf && MenusManager.Instance().transform.Find("matchmakingPanelObj").gameObject.activeSelf);
    }

    static void WatchVideo(AdController.RewardID reward)
    {
        Assert.True(Engine.RunUntil(() => Advertisement.IsReady("rewardedVideo"), 10));
        AdController.Instance().ShowRewardedVideoAd(reward);
        Engine.Frames(2);
    }

    [Fact]
    public void WatchedVideosUnlockAtTheirCountAndAVideoOfCoinsPays()
    {
        Transform menu = OpenCharacterMenu("male_head_02");
        CharacterSelectButtons select = Buttons(menu);
        // The video slot stays hidden; the second way, gems, shows.
        Assert.False(Active(select, "buttons", 0));
        Assert.Equal("100", Shown(select, "buttonTexts", 1));

        // A reward that comes before any button was pressed counts too.
        WatchVideo(AdController.RewardID.CHAR_UNLOCK);
        WatchVideo(AdController.RewardID.CHAR_UNLOCK);
        Assert.False(Head.Create("male_head_02").IsUnlocked());
        // Two rewarded videos are not enough. The third reaches the count and unlocks the head.
        WatchVideo(AdController.RewardID.CHAR_UNLOCK);
        Assert.True(Head.Create("male_head_02").IsUnlocked());
        Assert.True(Active(select, "battleButton"));

        int coins = GameController.numCoins;
        Assert.True(Engine.RunUntil(() => Advertisement.IsReady("rewardedVideo"), 10));
        // The separate video button pays 20 coins, both into PlayerPrefs and onto the coin text.
        MenuWorld.Press(menu, "videoButton");
        Engine.Frames(2);
        Assert.Equal(coins + 20, PlayerPrefs.GetInt("numCoins"));
        Assert.Equal((coins + 20).ToString(), MenuWorld.Get<Text>(CurrencyUI.Instance(), "coinsText").text);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void SharesUnlockOnceTheirCountIsReached()
    {
        OpenCharacterMenu("female_head_02");
        // ProcessShares returns true only on the call that reaches the count: 4 is too few, 5
        // unlocks, and 6 after the unlock returns false.
        Assert.Equal("FREE", Shown(Buttons(MenuCharacter.Instance().transform), "buttonTexts", 0));
        Assert.False(CharacterWheel.Instance.ProcessShares(4));
        Assert.True(CharacterWheel.Instance.ProcessShares(5));
        Assert.True(Head.Create("female_head_02").IsUnlocked());
        Assert.False(CharacterWheel.Instance.ProcessShares(6));
    }

    [Fact]
    public void FollowingOnInstagramUnlocksItsCharacterOnReturningToTheGame()
    {
        Transform menu = OpenCharacterMenu("female_head_03");
        CharacterSelectButtons select = Buttons(menu);
        // Button 0 opens the follow sub-window. Pressing Follow opens a page, but the head stays
        // locked until the game regains focus.
        MenuWorld.Press(select.transform, "button0");
        GameObject window = MenuWorld.Get<GameObject>(select, "instaSubWindow");
        Assert.True(window.activeSelf);
        MenuWorld.Press(window.transform, "Follow");
        Assert.Equal("https://www.instagram.com/example_studio/", Engine.openedUrls.Last());
        Assert.False(Head.Create("female_head_03").IsUnlocked());

        // Regaining focus unlocks the head, shows the prize confirmation, closes the sub-window
        // and brings back battle.
        Engine.Focus(true);
        Assert.True(Head.Create("female_head_03").IsUnlocked());
        Assert.Equal("Prize Unlocked!", MenuWorld.Get<Text>(ConfirmationWindow.Instance(), "text").text);
        Assert.False(window.activeSelf);
        Assert.True(Active(select, "battleButton"));
    }

    [Fact]
    public void APackUnlocksItsCharacterOnlyOncePaid()
    {
        Transform menu = OpenCharacterMenu("vincent_head");
        CharacterSelectButtons select = Buttons(menu);
        Assert.Equal("GET PACK", Shown(select, "buttonTexts", 0));
        MenuWorld.Press(select.transform, "button0");
        Assert.True(MenuWorld.Get<GameObject>(Purchaser.Instance(), "coinGroup").activeSelf);

        // The selection is moved off vincent_head so the test can show that a finished purchase
        // reselects the pack's character.
        PlayerPrefs.SetString("selectedHead", "gary_head");
        Purchaser.Instance().BuySurvivorPack();
        // Starting the purchase unlocks nothing. Only the billing report addressed to "Purchaser"
        // does, and churchill_head stays locked after it.
        Engine.RunFor(1f);
        Assert.False(Head.Create("vincent_head").IsUnlocked());

        Assert.True(Billing.ReportPurchase("Purchaser"));
        Engine.Frames(2);
        Assert.True(Head.Create("vincent_head").IsUnlocked());
        Assert.False(Head.Create("churchill_head").IsUnlocked());
        Assert.Equal("vincent_head", PlayerPrefs.GetString("selectedHead"));
        Assert.Equal("    Vincent    ", Shown(select, "nameText"));
        Assert.True(Active(select, "battleButton"));
    }

    [Fact]
    public void TheClothingCollectionShowsRarityAndLocksAndAnItemUnlocks()
    {
        // Storing 0 for the pants makes sure that item starts locked.
        MenuWorld.StartReturning(() => PlayerPrefs.SetInt("clothing_pants_00", 0));
        MenusManager.Instance().OpenMenu(MenuType.CHARACTER);
        Transform menu = MenuCharacter.Instance().transform;
        MenuWorld.Press(menu, "ClothingButton");
        ClothingPanelEntry[] entries = menu.GetComponentsInChildren<ClothingPanelEntry>();
        Assert.Equal(20, entries.Length);
        Color[] colors = MenuWorld.Get<Color[]>(entries[0], "rarityColors");
        foreach (ClothingPanelEntry e in entries)
        {
            Clothing item = PrefabFactory.Instance.CreateClothingPrefab(e.id).GetComponent<Clothing>();
            // Items with no special unlock type take the rarity colour indexed by their rarity,
            // and all others take one fixed colour. The lock shows exactly when the item is
            // locked.
            Color expected = item.unlockType == Clothing.UnlockType.NONE ? colors[(int)item.rarity] : new Color32(0xFF, 0xE0, 0xB2, 0xFF);
            Assert.Equal(expected, MenuWorld.Get<Image>(e, "rarityBackground").color);
            Assert.Equal(!item.IsUnlocked(), Active(e, "lockObject"));
        }

        ClothingPanelEntry pants = entries.Single(e => e.id == "clothing_pants_00");
        Assert.True(Active(pants, "lockObject"));
        Assert.True(MenuWorld.Get<Image>(pants, "lockIconImage").gameObject.activeSelf);
        // Unlocking stores 1 for the item, hides its lock and puts one model under
        // clothingParentTransform after a frame.
        pants.Unlock();
        Engine.Frame();
        Assert.Equal(1, PlayerPrefs.GetInt("clothing_pants_00"));
        Assert.False(Active(pants, "lockObject"));
        Assert.Equal(1, MenuWorld.Get<RectTransform>(pants, "clothingParentTransform").childCount);
        Assert.Empty(Engine.exceptions);
    }
}
