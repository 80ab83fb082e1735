using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The coin and gem counters; its first child is the currency bar.
/// </summary>
public class CurrencyUI : MonoBehaviour
{
    [SerializeField] private Text coinsText;
    [SerializeField] private Text gemsText;

    private static CurrencyUI currencyUI;

    public static CurrencyUI Instance()
    {
        return currencyUI;
    }

    void Awake()
    {
        currencyUI = this;
    }

    public void UpdateUI()
    {
        coinsText.text = GameController.numCoins.ToString();
        gemsText.text = GameController.numGems.ToString();
    }
}
