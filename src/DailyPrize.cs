using UnityEngine;

/// <summary>
/// The daily prize box; its offer of a video for more goes once ads are removed.
/// </summary>
public class DailyPrize : MonoBehaviour
{
    [SerializeField] private GameObject videoButton;

    public void CheckNoAds()
    {
        videoButton.SetActive(AdController.noAds == 0);
    }
}
