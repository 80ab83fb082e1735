using UnityEngine;

/// <summary>
/// Offers free gems for a rewarded video (AdController's FREE_GEMS), again after each one.
/// </summary>
public class WatchAgainMenu : MonoBehaviour
{
    [SerializeField] private int gems = 5;

    public void FinishedRewardedVideo()
    {
        GameController.GetGems(gems);
        GameController.Save();
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
        CurrencyUI.Instance().UpdateUI();
        ConfirmationWindow.Instance().Open(Localizer.String("gr_190", false, new string[] { gems.ToString() }));
    }
}
