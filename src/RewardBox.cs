using UnityEngine;

/// <summary>
/// Receives a reward from AdController.
/// </summary>
public class RewardBox : MonoBehaviour
{
    public void OpenBox()
    {
        // TODO [17] the PRIZE_BOX_COINS reward
    }
}
