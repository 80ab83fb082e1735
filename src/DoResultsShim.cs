/*
 * Relays two calls to the assigned match-over menu: results followed by their sound, and the coin
 * text refresh.
 */
using UnityEngine;

public class DoResultsShim : MonoBehaviour {

    [SerializeField] private MenuMatchOverMP menu;

    public void DoResults()
    {
        menu.DoResultsMenu();
        menu.ResultsSound();
    }

    public void DoCoinUIUpdate()
    {
        menu.UpdateCoinsValueText();
    }
}
