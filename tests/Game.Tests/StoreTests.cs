/*
 * Exercises the in-app store and the ad controller by driving the menu scene and checking what the
 * game does in response. Each test starts the menu through MenuWorld, presses buttons, advances
 * engine time and then asserts on static game state, PlayerPrefs, UI text, log lines and billing
 * requests. Purchases take a fixed path: a button asks Billing for an index, and
 * Billing.ReportPurchase sends the success back to the Purchaser object. The IAP flag server's
 * /commits list shows what got committed. ClosedStoreTests repeats a purchase attempt against a
 * fixture built with "0" and expects no billing request.
 */
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>The store and the ads, from the menu scene the host builds, the IAP flag server answering.</summary>
public class StoreTests : IClassFixture<StandInServers>
{
    /// <summary>
    /// xUnit creates one fixture per test class and hands the same instance to every test in it, so
    /// the server address in servers.iap stays the same across these tests.
    /// </summary>
    readonly StandInServers servers;

    public StoreTests(StandInServers servers) { this.servers = servers; }

    /// <summary>
    /// Store asks Purchaser.Instance() again on each access instead of keeping a reference.
    /// </summary>
    static Purchaser Store { get { return Purchaser.Instance(); } }
    /// <summary>
    /// Looks up a Text by field name on owner through MenuWorld.Get and returns its current text,
    /// so labels can be checked without public accessors.
    /// </summary>
    static string Label(object owner, string field) { return MenuWorld.Get<Text>(owner, field).text; }
    static GameObject Window(object owner, string field) { return MenuWorld.Get<GameObject>(owner, field); }
    /// <summary>
    /// Finds the child by path under the object named "Purchaser" and invokes its onClick listeners
    /// directly, without simulating a pointer click.
    /// </summary>
    static void Press(string path) { GameObject.Find("Purchaser").transform.Find(path).GetComponent<Button>().onClick.Invoke(); }
    /// <summary>
    /// Blocks on .Result, so the returned body is the server's commit list at the moment of the
    /// call.
    /// </summary>
    string Commits() { return new HttpClient().GetStringAsync("http://" + servers.iap + "/commits").Result; }

    /// <summary>The menu is up and the flag server has answered.</summary>
    static void Start(System.Action before = null)
    {
        // The before action is passed to StartReturning so that PlayerPrefs can be seeded before
        // the menu reads them.
        MenuWorld.StartReturning(before);
        // Fails the test if the "##: " log line does not appear within the bound of 100 that
        // RunUntil is given.
        Assert.True(Engine.RunUntil(() => MenuWorld.Logged("##: "), 100));
    }

    [Fact]
    public void TheStoreWindowOpensWithItsPricesAndCloses()
    {
        // Seeding beastPackPurchased before startup is what makes beastPackPrice read "OWNED"
        // instead of a price.
        Start(() => PlayerPrefs.SetInt("beastPackPurchased", 1));
        Assert.Equal(("￥6.00", "OWNED", "￥12.00"), (Label(Store, "coins1Text"), Label(Store, "beastPackPrice"), Label(Store, "heroPackPrice")));
        Assert.Equal(("￥5.00", "--", "-.--"), (Store.GetPrice(Purchaser.kProductID_cowgirl), Store.GetPrice(Purchaser.kProductID_vic), Store.GetProductPrice(Purchaser.kProductIDGemsPack)));
        Assert.True(MenuWorld.Logged("Android com.unity3d.player.UnityPlayer: CallStatic restorePurchase()"));

        Store.ShowCoins();
        Assert.True(Window(Store, "canvas").activeSelf && Window(Store, "coinGroup").activeSelf);
        Press("canvas/coinGroup/Close");
        Assert.False(Window(Store, "canvas").activeSelf);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void BuyingAsksTheBillingHostAndStaysUnpaid()
    {
        Start();
        string commits = Commits();
        Store.ShowCoins();
        Press("canvas/coinGroup/BuyGems");
        // Billing.requested records the index the purchase was made for, here "0" for the gems
        // button.
        Assert.Equal(new[] { "0" }, Billing.requested.ToArray());
        Assert.True(MenuWorld.Logged("####################BuyProduct: 0, Purchaser"));
        Engine.RunFor(2f);
        Assert.Equal(0, GameController.numGems);
        Assert.True(Window(Store, "canvas").activeSelf);
        Assert.Equal(commits, Commits());
    }

    [Fact]
    public void AReportedPurchaseGrantsTheProductAndCommitsIt()
    {
        Start();
        // Split yields one more part than there are "pid" matches. For example, a body with two
        // pids gives 3 parts, and only the difference is used later, so the extra part cancels
        // out.
        int commits = Commits().Split("pid").Length;
        Store.ShowCoins();
        Press("canvas/coinGroup/BuyGems");
        // ReportPurchase returns true when the Purchaser had a pending request to complete.
        Assert.True(Billing.ReportPurchase("Purchaser"));
        Assert.Equal((300, 300), (GameController.numGems, PlayerPrefs.GetInt("numGems")));
        Assert.Equal("You got 300 gems!", Label(ConfirmationWindow.Instance(), "text"));
        Assert.False(Window(Store, "canvas").activeSelf);
        Assert.Equal("300", MenuWorld.Get<Text>(CurrencyUI.Instance(), "gemsText").text);
        // With the first request already reported, a second report returns false, and the gem
        // count stays at 300.
        Assert.False(Billing.ReportPurchase("Purchaser"));

        Press("canvas/coinGroup/BuySurvivorPack");
        // Only "1" remains, so the earlier "0" was removed from the list when it was reported.
        Assert.Equal(new[] { "1" }, Billing.requested.ToArray());
        Billing.ReportPurchase("Purchaser");
        Assert.Equal((1, "vincent_head", "OWNED"), (PlayerPrefs.GetInt("heroPackPurchased"), PlayerPrefs.GetString("selectedHead"), Label(Store, "heroPackPrice")));
        Assert.Equal(300, GameController.numGems);

        // Commits reach the server asynchronously, so the test polls until exactly two more pid
        // entries appear.
        Assert.True(Engine.RunUntil(() => Commits().Split("pid").Length == commits + 2, 100));
        // The two commits arrive in purchase order, each with package "Unknown".
        Assert.EndsWith("{\"package\":\"Unknown\",\"pid\":\"" + Purchaser.kProductIDGemsPack + "\"},{\"package\":\"Unknown\",\"pid\":\"" + Purchaser.kProductID_survivorpack + "\"}]", Commits());
        Assert.Empty(Engine.exceptions);
    }

    class Products : IStoreController, IExtensionProvider
    {
        /// <summary>
        /// Each product is priced "$" plus the length of its id, so the price labels show which
        /// product fed them.
        /// </summary>
        public ProductCollection products { get; } = new ProductCollection(new[] { Purchaser.kProductID_diamond_membership, Purchaser.kProductIDGemsPack,
            Purchaser.kProductID_beastpack, Purchaser.kProductID_survivorpack, Purchaser.kProductIDNoAds, Purchaser.kProductID_noads_heropack }
            .Select(id => new Product(new ProductDefinition(id, id), new ProductMetadata("$" + id.Length))).ToArray());
        /// <summary>
        /// Returns no extension of any kind, so Purchaser initialises without store-specific
        /// extensions.
        /// </summary>
        public T GetExtension<T>() where T : IStoreExtension { return default(T); }
    }

    [Fact]
    public void UnknownProductsAndIndexesOwnedPacksAndAnUnpaidSubscriptionAreRefused()
    {
        Start(() => { PlayerPrefs.SetInt("beastPackPurchased", 1); PlayerPrefs.SetInt("diamondMember", 1); });
        Store.BuyProductID(Purchaser.kProductID_vic);
        Assert.True(MenuWorld.Logged("####ERROR: product: " + Purchaser.kProductID_vic + " is not configured!"));
        Press("canvas/coinGroup/BuyBeastPack");
        Press("canvas/coinGroup/noAdsStoreButton");
        Assert.Empty(Billing.requested);

        // Covers an out-of-range index, a negative one and a non-numeric one. The test asserts
        // only the log line for the non-numeric one, plus the fact that none of them grants gems.
        foreach (string index in new[] { "15", "-1", "two" })
            GameObject.Find("Purchaser").SendMessage("OnPurchaseSuccess", index);
        Assert.True(MenuWorld.Logged("####ERROR: index two is not configured!"));
        Assert.Equal(0, GameController.numGems);

        // A store that initialises reports no paid subscription: membership is off.
        Store.OnInitialized(new Products(), new Products());
        // diamondMember was seeded as 1, and initialising without a paid subscription resets it to
        // 0.
        Assert.Equal(0, PlayerPrefs.GetInt("diamondMember"));
        // "$24" follows from a 24-character product id feeding coins1Text. The beast pack stays
        // "OWNED" because its PlayerPrefs flag outranks the store price.
        Assert.Equal(("$24", "OWNED", "$30"), (Label(Store, "coins1Text"), Label(Store, "beastPackPrice"), Store.noAdsHeroPrice[1].text));
    }

    [Fact]
    public void RewardedVideosGrantTheirRewardOnceWatched()
    {
        MenuWorld.StartReturning();
        AdController ads = AdController.Instance();
        // The first press arrives before ads are initialised, so the controller only logs that the
        // rewarded ad is not ready.
        MenuWorld.Press(ads, "newEventWindow/videoButton");
        Assert.True(MenuWorld.Logged("Rewarded Ad not ready"));
        Engine.Frames(2);
        Assert.True(Advertisement.isInitialized);
        Assert.Equal(50, GameController.earnableCoins);

        MenuWorld.Press(ads, "newEventWindow/videoButton");
        Assert.True(AdController.inAd && AudioListener.volume == 0f);
        Engine.Frames(2);
        // A watched video raises earnableCoins from 50 to 75, turns the bonus on and updates the
        // menu label.
        Assert.Equal((75, true, "75"), (GameController.earnableCoins, GameController.IsEarnableCoinsBonusEnabled(), Label(MenuStart.Instance, "earnableCoinsText")));
        Assert.False(Window(ads, "newEventWindow").activeSelf);
        Assert.True(!AdController.inAd && AudioListener.volume == 1f);
        Assert.True(MenuWorld.Logged("Analytics: WatchedRewardedAd"));

        // Each offer's button plays its video, and the video watched pays its reward.
        RewardBox box = Object.FindObjectOfType<RewardBox>();
        GameObject spin = Window(Object.FindObjectOfType<LootBox>(), "spinButton");
        // Each pair holds a button path and a check that runs after the video. The check is a
        // lambda, so it reads state only after the two frames have passed.
        var watched = new (string, System.Func<bool>)[] {
            ("WatchAgainMenu/videoButton", () => GameController.numGems == 5 && Label(ConfirmationWindow.Instance(), "text") == "You got 5 gems!"),
            ("RewardBox/videoButton", () => GameController.numCoins == 65 && !box.gameObject.activeSelf),
            ("LootBox/reSpinButton", () => spin.activeSelf),
            ("PerkPrompt/window/videoButton", () => JsonUtility.FromJson<Weapon.WeaponDescriptor>(PlayerPrefs.GetString("StartBonusDescriptor")) is var gun
                && gun.isReward && gun.rarity == Rarity.RARE && gun.baseId != "") };
        foreach (var (offer, granted) in watched)
        {
            MenuWorld.Press(MenusManager.Instance(), offer);
            Engine.Frames(2);
            // Passing the offer path as the message shows which offer failed.
            Assert.True(granted(), offer);
        }
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheNoAdsPurchaseTurnsAdsOff()
    {
        MenuWorld.StartReturning();
        // noAds is a static field; setting it to 0 puts interstitials in use before the purchase
        // turns them off.
        AdController.noAds = 0;
        Assert.True(AdController.Instance().UsingInterstitials());
        GameObject video = Window(Object.FindObjectOfType<DailyPrize>(), "videoButton");
        GameObject noAdsButton = GameObject.Find("Purchaser").transform.Find("canvas/coinGroup/noAdsStoreButton").gameObject;
        Store.ShowCoins();
        // The button is forced on so that the later inactive check proves ShowCoins hides it once
        // ads are bought.
        noAdsButton.SetActive(true);
        Assert.True(noAdsButton.activeSelf);
        Store.Dismiss();

        AdController.Instance().NoAdsPurchased();
        Assert.Equal((1, 1), (AdController.noAds, PlayerPrefs.GetInt("noAds")));
        Assert.False(video.activeSelf);
        Store.ShowCoins();
        Assert.False(noAdsButton.activeSelf);
        // Even two requests in a row, which force an ad in the next test, show nothing after the
        // no-ads purchase.
        Assert.False(AdController.Instance().ShowInterstitialAd() || AdController.Instance().ShowInterstitialAd());
    }

    [Fact]
    public void InterstitialsWaitForTheirTimeUnlessAskedForTwice()
    {
        MenuWorld.StartReturning();
        Engine.Frames(2);
        AdController.noAds = 0;
        AdController ads = AdController.Instance();
        Assert.False(ads.ShowInterstitialAd());
        // The first request is refused and the second one shows the ad together with the special
        // offer window.
        Assert.True(ads.ShowInterstitialAd());
        Assert.True(AdController.inInterstitialAd && Window(ads, "specialOfferWindow").activeSelf && AudioListener.volume == 0f);
        // The interstitial ends within 5.1 seconds of engine time, and the volume comes back to 1.
        Engine.RunFor(5.1f);
        Assert.False(AdController.inInterstitialAd);
        Assert.Equal(1f, AudioListener.volume);

        // Six minutes after an ad, one request is enough; right after one, it is too early.
        Engine.frameStep = 1f;
        // With one-second steps, 361 seconds of run time puts the clock just past six minutes
        // after the last ad.
        Engine.RunFor(361f);
        Assert.True(ads.ShowInterstitialAd());
        Engine.Frames(2);
        // Right after an ad, one request is too early again.
        Assert.False(ads.ShowInterstitialAd());
    }
}

/// <summary>The IAP flag server refusing purchases.</summary>
public class ClosedStoreServers : StandInServers
{
    public ClosedStoreServers() : base("0") { }
}

public class ClosedStoreTests : IClassFixture<ClosedStoreServers>
{
    public ClosedStoreTests(ClosedStoreServers servers) { }

    [Fact]
    public void TheFlagServersRefusalStopsPurchases()
    {
        MenuWorld.StartReturning();
        Assert.True(Engine.RunUntil(() => !IAPHelper.inst.AllowIAP, 100));
        Purchaser.Instance().ShowCoins();
        Purchaser.Instance().BuyGemsPack();
        Purchaser.Instance().BuyProductID(Purchaser.kProductID_koman);
        Assert.Empty(Billing.requested);
        // No BuyProduct log line of any kind shows that the refusal stops the purchase before it
        // reaches billing.
        Assert.False(MenuWorld.Logged("BuyProduct"));
    }
}
