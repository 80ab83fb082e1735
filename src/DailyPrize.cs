using UnityEngine;

/// <summary>
/// Receives a reward from AdController.
/// </summary>
public class DailyPrize : MonoBehaviour
{
    public void CheckNoAds()
    {
        // TODO [17] hide what no-ads removes
    }
}
