using UnityEngine;

/// <summary>
/// A prize box that a rewarded video opens (AdController's PRIZE_BOX_COINS): its coins are the player's.
/// </summary>
public class RewardBox : MonoBehaviour
{
    [SerializeField] private int coins = 25;

    public void OpenBox()
    {
        GameController.GetCoins(coins);
        GameController.Save();
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
        CurrencyUI.Instance().UpdateUI();
        gameObject.SetActive(false);
    }
}
