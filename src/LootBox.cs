using UnityEngine;

/// <summary>
/// The loot box's spin: a rewarded video (AdController's RE_SPIN) gives the spin back.
/// </summary>
public class LootBox : MonoBehaviour
{
    [SerializeField] private GameObject spinButton;
    [SerializeField] private GameObject reSpinButton;

    public void RestartLootbox()
    {
        reSpinButton.SetActive(false);
        spinButton.SetActive(true);
    }
}
