using UnityEngine;

/// <summary>
/// Receives a reward from AdController.
/// </summary>
public class LootBox : MonoBehaviour
{
    public void RestartLootbox()
    {
        // TODO [17] the RE_SPIN reward
    }
}
