using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu: the player's name and level. Its first opening in a session also presents the
/// cross-promotion and fetches the current event, whose coins become the earnable coins.
/// </summary>
public class MenuStart : Menu
{
    [SerializeField] private Text playerNameText;
    [SerializeField] private Text levelText;
    [SerializeField] private PromoButton promoButton;
    [SerializeField] private Text earnableCoinsText;

    // Set once the main menu has been shown in this session.
    public static bool hasOpened;

    private static MenuStart menuStart;

    public static MenuStart Instance
    {
        get
        {
            return menuStart;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        menuStart = this;
    }

    public override void OpenMenu()
    {
        base.OpenMenu();
        if (!hasOpened)
        {
            hasOpened = true;
            promoButton.Present();
            EventManager.Instance.FetchCurrentEventInfo(OnEventInfo);
        }
        Refresh();
    }

    private void OnEventInfo(EventManager.EventInfo info)
    {
        if (info == null)
            return;
        GameController.ResetEarnableCoins(info.maxCoins, info.eventId, info.IsCustomEvent());
        EventManager.Instance.DoNotifications();
        Refresh();
    }

    public void Refresh()
    {
        playerNameText.text = PlayerPrefs.GetString("playerName");
        levelText.text = GameController.XpToLevel(PlayerPrefs.GetInt("highScore", 0)).ToString();
        CurrencyUI.Instance().UpdateUI();
        UpdateEarnableCoinsUI();
    }

    public void UpdateEarnableCoinsUI()
    {
        earnableCoinsText.text = GameController.earnableCoins.ToString();
    }
}
