/*
 * Shows Unity Ads interstitials and rewarded videos from one object kept across scene loads, and
 * sends a finished rewarded video to the reward that was asked for. ShowRewardedVideoAd stores a
 * RewardID and registers RewardedVideoWatched as the result callback. That callback grants the
 * reward only when the video finished, then always calls AdDone. Interstitials are held back by a
 * timer and a call counter, which AdDone and a five-second coroutine reset. Audio is muted while
 * an ad plays and restored afterwards from the "sound" preference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so Instance() returns null until an AdController has woken.
    /// </summary>
    private static AdController instance;

    private string gameId = "YOUR_UNITY_ADS_GAME_ID";

    public static bool inAd;
    public static bool inInterstitialAd;

    public static int noAds;

    [SerializeField]
    private WatchAgainMenu watchAgainMenu;

    [SerializeField]
    private LootBox lootbox;

    [SerializeField]
    private RewardBox rewardBox;

    [SerializeField]
    private MenuStart startMenu;

    [SerializeField]
    private GameObject newEventWindow;

    [SerializeField]
    private CharacterSelectButtons charSelect;

    [SerializeField]
    private DailyPrize dailyPrizeBox;

    [SerializeField]
    private GameObject specialOfferWindow;

    /// <summary>
    /// interstitialTime is the Time.time from which an interstitial may play, and interstitialCount
    /// counts ShowInterstitialAd calls since the last reset.
    /// </summary>
    private float interstitialTime;
    private float interstitialCount;

    public static bool vidOffered;

    private RewardID rewardID;

    private bool bannerLoaded;

    public enum RewardID
    {
        FREE_GEMS,
        COINS_20,
        POWER_UP,
        RE_SPIN,
        PRIZE_BOX_COINS,
        MORE_BATTLE_COINS,
        CHAR_UNLOCK
    }

    private Job showBannerJob;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);

        noAds = PlayerPrefs.GetInt("noAds", 0);
        noAds = 1;
    }

    public static AdController Instance()
    {
        return instance;
    }

    // Start is called before the first frame update
    private void Start()
    {
        // The first interstitial window opens 600 seconds after Start, while later resets use 360
        // seconds.
        interstitialTime = Time.time + 10.0f * 60f;
        interstitialCount = 0.0f;
        if (Advertisement.isSupported)
        {
            // Initialize the Ads service:
            Advertisement.Initialize(gameId, true);
        }
    }

    public void RewardedVideoWatched(ShowResult result)
    {
        // Skipped or failed results grant nothing but still reach AdDone, so inAd is cleared and
        // audio comes back.
        if (result == ShowResult.Finished)
        {
            AnalyticsManager.CustomEvent("WatchedRewardedAd");
            if (rewardID == RewardID.COINS_20)
            {
                // A COINS_20 reward is delivered only on the multiplayer match-over or character
                // menu; on any other menu it is dropped.
                if (MenusManager.Instance().GetCurMenuType() == MenuType.MP_MATCH_OVER)
                {
                    MenuMatchOverMP.Instance().FinishedRewardedVideo();
                }
                else if (MenusManager.Instance().GetCurMenuType() == MenuType.CHARACTER)
                {
                    MenuCharacter.Instance().FinishedRewardedVideo();
                }
            }
            else if (rewardID == RewardID.FREE_GEMS)
            {
                watchAgainMenu.FinishedRewardedVideo();
            }
            else if (rewardID == RewardID.POWER_UP)
            {
                PerkPrompt.Instance().RewardWithBonusGun();
            }
            else if (rewardID == RewardID.RE_SPIN)
            {
                lootbox.RestartLootbox();
            }
            else if (rewardID == RewardID.PRIZE_BOX_COINS)
            {
                rewardBox.OpenBox();
            }
            else if (rewardID == RewardID.MORE_BATTLE_COINS)
            {
                GameController.AddEarnableCoins(25);
                GameController.SetEarnableCoinsBonus(true);
                startMenu.UpdateEarnableCoinsUI();
                newEventWindow.SetActive(false);
            }
            else if (rewardID == RewardID.CHAR_UNLOCK)
            {
                charSelect.WatchedRewardedAd();
            }
            // Cleared only after a finished video, so an offer stays open after a skip.
            vidOffered = false;
        }
        AdDone(result);
    }

    private void AdDone(ShowResult result)
    {
        inAd = false;
        RestartInterstitialTime();

        // With no stored key the volume goes to full, and any stored value other than 1 mutes.
        if (PlayerPrefs.HasKey("sound"))
        {
            if (PlayerPrefs.GetInt("sound") == 1)
            {
                AudioListener.volume = 1.0f;
            }
            else
            {
                AudioListener.volume = 0.0f;
            }
        }
        else
        {
            AudioListener.volume = 1.0f;
        }
    }

    private void RestartInterstitialTime()
    {
        interstitialTime = Time.time + 6.0f * 60f;
        interstitialCount = 0.0f;
    }

    public bool UsingInterstitials()
    {
        // Interstitials need both noAds at 0 and the server-side popup-ad setting.
        return noAds == 0 && ServerSideSettings.CurrentSettings().UsePopupAds();
    }

    public bool ShowInterstitialAd()
    {
        // The counter goes up before the check, so calls that are refused still count.
        interstitialCount++;

        // Example: after a reset at time 100, interstitialTime is 460. A first call at 200 (count
        // 1) is refused, and a second call at 210 (count 2) passes even though 460 has not been
        // reached.
        if (!UsingInterstitials() || (Time.time < interstitialTime && interstitialCount < 2.0f))
        {
            return false;
        }

        if (Advertisement.IsReady("video"))
        {
            inInterstitialAd = true;
            // After five seconds this clears inInterstitialAd and restarts the timer, whatever the
            // ad result is.
            StartCoroutine(WaitThenNoInsterstitial(5.0f));

            ShowOptions options = new ShowOptions();
            // AdDone is the callback here, so an interstitial restores state without granting a
            // reward.
            options.resultCallback = AdDone;

            Advertisement.Show("video", options);
            AudioListener.volume = 0.0f;

            specialOfferWindow.SetActive(true);
        }
        else
        {
            return false;
        }

        return true;
    }

    private IEnumerator WaitThenNoInsterstitial(float waitTime)
    {
        yield return Util.WaitForSeconds(waitTime);
        inInterstitialAd = false;
        RestartInterstitialTime();
    }

    public bool IsRewardedVideoAvailable()
    {
        return false;
    }

    public void ShowRewardedVideoAd(RewardID reward)
    {
        if (!Advertisement.isInitialized)
        {
            Util.Log("Unity Ads Not Initialized");
        }

        if (Advertisement.IsReady("rewardedVideo"))
        {
            inAd = true;
            ShowOptions options = new ShowOptions();
            options.resultCallback = RewardedVideoWatched;

            Advertisement.Show("rewardedVideo", options);
            AudioListener.volume = 0.0f;
            // RewardedVideoWatched reads this field to pick which reward to grant.
            rewardID = reward;
        }
        else
        {
            Util.Log("Rewarded Ad not ready");
        }
    }

    public void ShowBannerAd()
    {
    }

    public void HideBannerAd()
    {
    }

    public void NoAdsPurchased()
    {
        noAds = 1;
        // Stored under the key that Awake reads at startup.
        PlayerPrefs.SetInt("noAds", 1);
        GameController.Save();

        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing);
        dailyPrizeBox.CheckNoAds();
    }
}
