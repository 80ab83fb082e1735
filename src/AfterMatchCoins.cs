/*
 * Each time this object is enabled, it asks the MenuMatchOverMP it sits under to give the
 * collected coins.
 */
using UnityEngine;

public class AfterMatchCoins : MonoBehaviour
{
    private void OnEnable()
    {
        MenuMatchOverMP menu = GetComponentInParent<MenuMatchOverMP>();
        if (menu != null)
        {
            menu.GiveCollectedCoins();
        }
    }
}
