using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System.Collections.Generic;

// Deriving the Purchaser class from IStoreListener enables it to receive messages
// from Unity Purchasing.
public class Purchaser : MonoBehaviour, IStoreListener
{
    // The Unity Purchasing system.
    private static IStoreController m_StoreController;

    // The store-specific Purchasing subsystems.
    private static IExtensionProvider m_StoreExtensionProvider;

    // Product identifiers for all products capable of being purchased: 
    // "convenience" general product identifiers for use with Purchasing, and their store-specific identifier 
    // counterparts for use with and outside of Unity Purchasing. Define store-specific identifiers 
    // also on each platform's publisher dashboard (iOS and Mac App Stores), Google Play Console, 
    // and Windows Store certification.

    public static string kProductIDNoAds = "wiz_dinosroyale_noads1";
    public static string kProductIDGemsPack = "wiz_dinosroyale_gemspack";
    public static string kProductID_cowgirl = "wiz_dinosroyale_cowgirl";
    public static string kProductID_cyborg = "wiz_dinosroyale_cyborg";
    public static string kProductID_gonch = "wiz_dinosroyale_gonch";
    public static string kProductID_jetjockey = "wiz_dinosroyale_jetjockey";
    public static string kProductID_kitten = "wiz_dinosroyale_kitten";
    public static string kProductID_koman = "wiz_dinosroyale_koman";
    public static string kProductID_vic = "wiz_dinosroyale_vic";
    public static string kProductID_raggenbone = "wiz_dinosroyale_raggenbone";
    public static string kProductID_oldman = "wiz_dinosroyale_oldman";
    public static string kProductID_soldier = "wiz_dinosroyale_soldier";
    public static string kProductID_francine = "wiz_dinosroyale_francine";
    public static string kProductID_cowboy = "wiz_dinosroyale_cowboy";
    public static string kProductID_ritchie = "wiz_dinosroyale_ritchie";
    public static string kProductID_grimesse = "wiz_dinosroyale_grimesse";
    public static string kProductID_beastpack = "wiz_dinosroyale_beastpack";
    public static string kProductID_survivorpack = "wiz_dinosroyale_survivorpack";
    public static string kProductID_noads_heropack = "wiz_dinosroyale_noads_heropack";
    public static string kProductID_diamond_membership = "wiz_dinosroyale_diamond_mem";

    public Text coins1Text;
    public Text beastPackPrice;
    public Text heroPackPrice;
    public Text noAdsPrice;
    public Text[] noAdsHeroPrice;
    public GameObject noAdsHeroStoreButton;
    public GameObject noAdsHeroOfferWindow;
    public GameObject noAdsStoreButton;

    [SerializeField]
    private Text diamondMemPriceMonthly;
    [SerializeField]
    private Text diamondMemPriceYearly;
    [SerializeField]
    private GameObject diamondWindow;
    [SerializeField]
    private GameObject diamondCoinsWindow;    

    [SerializeField]
    private GameObject canvas;
    [SerializeField]
    private GameObject coinGroup;
    [SerializeField]
    private SettingsMenu settingsMenu;

    [SerializeField]
    private CharacterWheel characterWheel;

    public static Purchaser purchaser;

    private int specialOfferAvailable;

    private SubscriptionManager subscriptionManager;

    /// <summary>
    /// The object persists across scene loads, and the static reference always points at the most
    /// recently awakened instance.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        purchaser = this;
    }

    public static Purchaser Instance()
    {
        return purchaser;
    }

    public void ShowCoins()
    {
        coinGroup.SetActive(true);
        SoundManager.PlaySound2D(GameSound.Menu_gunLoad, 1f);
        ShowCanvas();
    }

    public void ShowCanvas()
    {
        canvas.SetActive(true);
    }

    public void Dismiss()
    {
        canvas.SetActive(false);
        SoundManager.PlayMenuSoundStatic(false);
        GameController.Save();
    }

    /// <summary>
    /// The position of an id in this array is the product code exchanged with the Android side:
    /// BuyProductID sends the index as a string, and OnPurchaseSuccess and OnRestorePurchase map it
    /// back. For example, kProductID_beastpack goes out as "2", and "2" comes back as beastpack.
    /// Reordering or inserting entries changes the code of every later product. Ids not listed
    /// here, such as kProductIDNoAds, are refused by BuyProductID.
    /// </summary>
    private string[] productIds = { "wiz_dinosroyale_gemspack",
    "wiz_dinosroyale_survivorpack",
    "wiz_dinosroyale_beastpack",
    "wiz_dinosroyale_koman",
    "wiz_dinosroyale_raggenbone",
    "wiz_dinosroyale_oldman",
    "wiz_dinosroyale_soldier",
    "wiz_dinosroyale_gonch",
    "wiz_dinosroyale_francine",
    "wiz_dinosroyale_cowboy",
    "wiz_dinosroyale_kitten",
    "wiz_dinosroyale_jetjockey",
    "wiz_dinosroyale_ritchie",
    "wiz_dinosroyale_cowgirl",
    "wiz_dinosroyale_grimesse"};

    // Start is called before the first frame update
    void Start()
    {
        // IAPHelper must exist before any purchase, because BuyProductID reads
        // IAPHelper.inst.AllowIAP.
        IAPHelper.Create();
        IAPHelper.inst.Request_IAPFlag();

        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    /// <summary>
    /// Fills the price labels with fixed text, then asks the Android side to restore earlier
    /// purchases. Restored items come back through OnRestorePurchase, in the same index form as
    /// OnPurchaseSuccess.
    /// </summary>
    public void InitializePurchasing()
    {
        coins1Text.text = "￥6.00";
        // A pack already owned, as recorded by its PlayerPrefs flag, shows localized text instead
        // of a price.
        beastPackPrice.text = (PlayerPrefs.GetInt("beastPackPurchased", 0) == 0) ? "￥12.00" : Localizer.String("gr_469", true);
        heroPackPrice.text = (PlayerPrefs.GetInt("heroPackPurchased", 0) == 0) ? "￥12.00" : Localizer.String("gr_469", true);
        Debug.Log("####################RestorePurchase: ");
        using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            cls.CallStatic("restorePurchase");
        }
    }

    /// <summary>
    /// Both references are assigned only in OnInitialized.
    /// </summary>
    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// productID must be a product in the store controller's catalog. Before initialization this
    /// returns "-.--", while GetPrice returns its fixed table.
    /// </summary>
    public string GetProductPrice(string productID)
    {
        if (IsInitialized())
        {
            return m_StoreController.products.WithID(productID).metadata.localizedPriceString;
        }
        return "-.--";
    }

    public void BuyGemsPack()
    {
        BuyProductID(kProductIDGemsPack);
    }

    public void BuyBeastPack()
    {
        // Non-consumable guard: once beastPackPurchased is 1, the call does nothing.
        if (PlayerPrefs.GetInt("beastPackPurchased", 0) == 0)
        {
            BuyProductID(kProductID_beastpack);
        }
    }

    public void BuySurvivorPack()
    {
        // This shares the heroPackPurchased flag with the no-ads and hero bundle, so buying either
        // one blocks this call.
        if (PlayerPrefs.GetInt("heroPackPurchased", 0) == 0)
        {
            BuyProductID(kProductID_survivorpack);
        }
    }

    public void BuyNoAdsAndHeroPack()
    {
        BuyProductID(kProductID_noads_heropack);
    }

    public void BuyNoAds()
    {
        if (AdController.noAds == 0)
        {
            BuyProductID(kProductIDNoAds);
        }
    }

    public void BuySubscription()
    {
    }

    public void BuyProductID(string productId)
    {
        // Returns without logging when the IAPHelper flag disallows purchases.
        if (!IAPHelper.inst.AllowIAP)
            return;

        int index = System.Array.IndexOf(productIds, productId);
        if (-1 == index)
        {
            Debug.LogError("####ERROR: product: " + productId + " is not configured!");
            return;
        }
        // From here on, productId holds the array index as text ("0" to "14"), not the store id.
        productId = index.ToString();

        Debug.Log("####################BuyProduct: " + productId + ", " + gameObject.name);
        using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            cls.CallStatic("purchaseProduct", productId);
        }
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Util.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Util.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) =>
            {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Util.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Util.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    /// <summary>
    /// The diamondMember flag is rewritten on every initialization: it is 1 only when the product
    /// has a receipt and the subscription info reports Result.True.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Util.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        Product product = m_StoreController.products.WithID(kProductID_diamond_membership);
        if (product.receipt != null)
        {
            subscriptionManager = new SubscriptionManager(product, null);
            if (subscriptionManager.getSubscriptionInfo().isSubscribed() != Result.True)
            {
                PlayerPrefs.SetInt("diamondMember", 0);
            }
            else
            {
                PlayerPrefs.SetInt("diamondMember", 1);
            }
        }
        else
        {
            PlayerPrefs.SetInt("diamondMember", 0);
        }

        // These labels replace the fixed text set in InitializePurchasing with store-localized
        // prices.
        coins1Text.text = controller.products.WithID(Purchaser.kProductIDGemsPack).metadata.localizedPriceString;
        beastPackPrice.text = (PlayerPrefs.GetInt("beastPackPurchased", 0) == 0) ? controller.products.WithID(Purchaser.kProductID_beastpack).metadata.localizedPriceString : Localizer.String("gr_469", true);
        heroPackPrice.text = (PlayerPrefs.GetInt("heroPackPurchased", 0) == 0) ? controller.products.WithID(Purchaser.kProductID_survivorpack).metadata.localizedPriceString : Localizer.String("gr_469", true);
        noAdsPrice.text = (AdController.noAds == 0) ? controller.products.WithID(Purchaser.kProductIDNoAds).metadata.localizedPriceString : Localizer.String("gr_469", true);
        // noAdsHeroPrice needs at least two elements.
        noAdsHeroPrice[0].text = noAdsHeroPrice[1].text = controller.products.WithID(Purchaser.kProductID_noads_heropack).metadata.localizedPriceString;
        // The bundle button shows only while the hero pack is not owned and interstitial ads are
        // in use.
        noAdsHeroStoreButton.SetActive(PlayerPrefs.GetInt("heroPackPurchased", 0) == 0 && AdController.Instance().UsingInterstitials());
        noAdsStoreButton.SetActive(ServerSideSettings.CurrentSettings().UsePopupAds());
    }

    /// <summary>
    /// The store price is used once the controller exists. Otherwise the price comes from this
    /// fixed table, which is rebuilt on every call. An id not in the table returns "--". Add throws
    /// on a duplicate key, so each product may appear only once.
    /// </summary>
    public string GetPrice(string id)
    {
        if (m_StoreController != null)
        {
            return m_StoreController.products.WithID(id).metadata.localizedPriceString;
        }
        Dictionary<string, string> prices = new Dictionary<string, string>();
        prices.Add(kProductIDGemsPack, "￥6.00");
        prices.Add(kProductID_survivorpack, "￥12.00");
        prices.Add(kProductID_beastpack, "￥12.00");
        prices.Add(kProductID_koman, "￥6.00");
        prices.Add(kProductID_raggenbone, "￥12.00");
        prices.Add(kProductID_oldman, "￥6.00");
        prices.Add(kProductID_soldier, "￥12.00");
        prices.Add(kProductID_gonch, "￥6.00");
        prices.Add(kProductID_francine, "￥6.00");
        prices.Add(kProductID_cowboy, "￥6.00");
        prices.Add(kProductID_kitten, "￥6.00");
        prices.Add(kProductID_jetjockey, "￥12.00");
        prices.Add(kProductID_ritchie, "￥6.00");
        prices.Add(kProductID_cowgirl, "￥5.00");
        prices.Add(kProductID_grimesse, "￥10.00");
        if (prices.ContainsKey(id))
        {
            return prices[id];
        }
        return "--";
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Util.Log("OnInitializeFailed InitializationFailureReason:" + error);

        // A chained assignment sets all four labels to the same text.
        noAdsPrice.text = heroPackPrice.text = beastPackPrice.text = coins1Text.text = "---";
    }

    /// <summary>
    /// Unity Purchasing callback. Unlike ProcessPurchaseResult, it does not call Request_CommitIAP.
    /// Returning Complete means the store will not deliver this purchase again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A consumable product has been purchased by this user.
        if (string.Equals(args.purchasedProduct.definition.id, kProductIDGemsPack, StringComparison.Ordinal))
        {
            Util.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The gem amount and the "300" argument to the message must stay equal.
            GameController.GetGems(300);
            ConfirmationWindow.Instance().Open(Localizer.String("gr_190", false, new string[] { "300" }));
        }
        // Or ... a non-consumable product has been purchased by this user.
        else if (string.Equals(args.purchasedProduct.definition.id, kProductIDNoAds, StringComparison.Ordinal))
        {
            Util.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            AdController.Instance().NoAdsPurchased();
            ConfirmationWindow.Instance().Open(Localizer.String("gr_192", false));
            noAdsPrice.text = Localizer.String("gr_469", true);
        }
        // Or ... a no-ads and hero pack has been purchased.
        else if (string.Equals(args.purchasedProduct.definition.id, kProductID_noads_heropack, StringComparison.Ordinal))
        {
            Util.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            AdController.Instance().NoAdsPurchased();
            ConfirmationWindow.Instance().Open(Localizer.String("gr_192", false));
            // The bundle grants the survivor pack contents through the survivorpack id.
            characterWheel.ProcessIAP(kProductID_survivorpack);
            noAdsHeroStoreButton.SetActive(false);
            noAdsHeroOfferWindow.SetActive(false);

            heroPackPrice.text = Localizer.String("gr_469", true);
            noAdsPrice.text = Localizer.String("gr_469", true);
            PlayerPrefs.SetInt("heroPackPurchased", 1);
            PlayerPrefs.SetString("selectedHead", "vincent_head");
            StartCoroutine(CharacterWheel.Instance.SnapToSelectedCharacter());
        }
        else if (string.Equals(args.purchasedProduct.definition.id, kProductID_survivorpack, StringComparison.Ordinal))
        {
            characterWheel.ProcessIAP(kProductID_survivorpack);
            heroPackPrice.text = Localizer.String("gr_469", true);
            PlayerPrefs.SetInt("heroPackPurchased", 1);
            //choose one of the new ones, preferrably vincent
            PlayerPrefs.SetString("selectedHead", "vincent_head");
            StartCoroutine(CharacterWheel.Instance.SnapToSelectedCharacter());
        }
        else if (string.Equals(args.purchasedProduct.definition.id, kProductID_beastpack, StringComparison.Ordinal))
        {
            characterWheel.ProcessIAP(kProductID_beastpack);
            beastPackPrice.text = Localizer.String("gr_469", true);
            PlayerPrefs.SetInt("beastPackPurchased", 1);
            //choose one of the new ones, preferrably churchill
            PlayerPrefs.SetString("selectedHead", "churchill_head");
            StartCoroutine(CharacterWheel.Instance.SnapToSelectedCharacter());
        }
        else
        {
            characterWheel.ProcessIAP(args.purchasedProduct.definition.id);
        }
        // Shared tail for every product: save, play the sound, close the canvas and refresh the
        // currency display.
        GameController.Save();
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1);
        Dismiss();
        CurrencyUI.Instance().UpdateUI();

        var properties = new Dictionary<string, object>() { { "IAP_ID", args.purchasedProduct.definition.id } };
        AnalyticsManager.CustomEvent("MadeIAPPurchase", properties);

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Util.Log(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

    /// <summary>
    /// Android callback carrying an array index as text. Non-numeric or out-of-range values are
    /// logged and ignored. For example, "3" resolves to kProductID_koman.
    /// </summary>
    public void OnPurchaseSuccess(string productId)
    {
        Debug.Log("####################OnPurchaseSuccess: " + productId);
        int index = -1;
        if (!int.TryParse(productId, out index) || index < 0 || index >= productIds.Length)
        {
            Debug.LogError("####ERROR: index " + productId + " is not configured!");
            return;
        }
        productId = productIds[index];

        // The Android side is notified before the reward is granted. OnRestorePurchase sends no
        // such notification.
        using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            cls.CallStatic("purchaseNotifiedCallback");
        }

        ProcessPurchaseResult(productId);
    }

    public void OnRestorePurchase(string productId)
    {
        Debug.Log("####################OnRestorePurchase: " + productId);
        int index = -1;
        if (!int.TryParse(productId, out index) || index < 0 || index >= productIds.Length)
        {
            Debug.LogError("####ERROR: index " + productId + " is not configured!");
            return;
        }
        productId = productIds[index];
        ProcessPurchaseResult(productId);
    }

    /// <summary>
    /// The commit request is sent before any reward, for every product id passed in.
    /// </summary>
    public void ProcessPurchaseResult(string productId)
    {
        IAPHelper.inst.Request_CommitIAP(productId);

        // A consumable product has been purchased by this user.
        if (string.Equals(productId, kProductIDGemsPack, StringComparison.Ordinal))
        {
            // Each call adds 300 gems, including calls that arrive through OnRestorePurchase.
            GameController.GetGems(300);
            ConfirmationWindow.Instance().Open(Localizer.String("gr_190", false, new string[] { "300" }));
        }
        // Or ... a non-consumable product has been purchased by this user.
        else if (string.Equals(productId, kProductIDNoAds, StringComparison.Ordinal))
        {
            AdController.Instance().NoAdsPurchased();
            ConfirmationWindow.Instance().Open(Localizer.String("gr_192", false));
            noAdsPrice.text = Localizer.String("gr_469", true);
        }
        // Or ... a no-ads and hero pack has been purchased.
        else if (string.Equals(productId, kProductID_noads_heropack, StringComparison.Ordinal))
        {
            AdController.Instance().NoAdsPurchased();
            ConfirmationWindow.Instance().Open(Localizer.String("gr_192", false));
            characterWheel.ProcessIAP(kProductID_survivorpack);
            noAdsHeroStoreButton.SetActive(false);
            noAdsHeroOfferWindow.SetActive(false);

            heroPackPrice.text = Localizer.String("gr_469", true);
            noAdsPrice.text = Localizer.String("gr_469", true);
            PlayerPrefs.SetInt("heroPackPurchased", 1);
            // The selected head is stored before the wheel coroutine starts.
            PlayerPrefs.SetString("selectedHead", "vincent_head");
            StartCoroutine(CharacterWheel.Instance.SnapToSelectedCharacter());
        }
        else if (string.Equals(productId, kProductID_survivorpack, StringComparison.Ordinal))
        {
            characterWheel.ProcessIAP(kProductID_survivorpack);
            heroPackPrice.text = Localizer.String("gr_469", true);
            PlayerPrefs.SetInt("heroPackPurchased", 1);
            //choose one of the new ones, preferrably vincent
            PlayerPrefs.SetString("selectedHead", "vincent_head");
            StartCoroutine(CharacterWheel.Instance.SnapToSelectedCharacter());
        }
        else if (string.Equals(productId, kProductID_beastpack, StringComparison.Ordinal))
        {
            characterWheel.ProcessIAP(kProductID_beastpack);
            beastPackPrice.text = Localizer.String("gr_469", true);
            PlayerPrefs.SetInt("beastPackPurchased", 1);
            //choose one of the new ones, preferrably churchill
            PlayerPrefs.SetString("selectedHead", "churchill_head");
            StartCoroutine(CharacterWheel.Instance.SnapToSelectedCharacter());
        }
        else
        {
            characterWheel.ProcessIAP(productId);
        }

        // Saves after the PlayerPrefs flags above are set, so ownership is included in the save.
        GameController.Save();
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1);
        Dismiss();
        CurrencyUI.Instance().UpdateUI();
    }
}
