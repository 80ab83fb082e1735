using UnityEngine;

/// <summary>
/// Receives a reward from AdController.
/// </summary>
public class WatchAgainMenu : MonoBehaviour
{
    public void FinishedRewardedVideo()
    {
        // TODO [17] the FREE_GEMS reward
    }
}
