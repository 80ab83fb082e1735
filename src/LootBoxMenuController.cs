using UnityEngine;

/// <summary>
/// The loot box of the match-over menu: it holds the coins the results granted (numPrizeCoins: the
/// match's, the rewarded ad's and the trophy's) and puts them in the player's balance once, when the
/// results close.
/// </summary>
public class LootBoxMenuController : MonoBehaviour
{
    void OnDisable()
    {
        if (MenuMatchOverMP.numPrizeCoins <= 0)
            return;
        GameController.GetCoins(MenuMatchOverMP.numPrizeCoins);
        MenuMatchOverMP.numPrizeCoins = 0;
        GameController.Save();
        CurrencyUI.Instance().UpdateUI();
    }
}
