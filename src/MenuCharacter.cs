/// <summary>
/// The character menu.
/// </summary>
public class MenuCharacter : Menu
{
    private static MenuCharacter menuCharacter;

    public static MenuCharacter Instance()
    {
        return menuCharacter;
    }

    protected override void Awake()
    {
        menuCharacter = this;
    }

    /// <summary>A player who never played the tutorial match is taken there, once, when a character is chosen.</summary>
    public void CheckDoTutorial()
    {
        if (!GameController.HasDoneTutorial())
        {
            GameController.SetDoneTutorial();
            NetworkManagerWiz.Instance().DoTutorial();
        }
    }

    /// <summary>The reward of a COINS_20 video watched in this menu.</summary>
    public void FinishedRewardedVideo()
    {
        GameController.GetCoins(20);
        CurrencyUI.Instance().UpdateUI();
        GameController.Save();
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
    }
}
