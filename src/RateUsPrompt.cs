using UnityEngine;
using UnityEngine.UI;

public class RateUsPrompt : MonoBehaviour
{
    [SerializeField]
    private string appStoreLinkAnd;

    [SerializeField]
    private string appStoreLinkIos;

    [SerializeField]
    private string appStoreLinkAmazon;

    [SerializeField]
    private GameObject prompt;

    private string link;

    private int gameLaunchesRateUs = 1;

    /// <summary>
    /// The prompt shows once the game has been opened gameLaunchesRateUs times before this open and
    /// the player has not rated it; Awake reads the count before MenusManager.Start adds this open.
    /// </summary>
    void Awake()
    {
        if (PlayerPrefs.GetInt("numOpens", 0) >= gameLaunchesRateUs && PlayerPrefs.GetInt("DidRateUs", 0) == 0)
            prompt.SetActive(true);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Any platform other than iPhone uses the Android link.
        link = Application.platform == RuntimePlatform.IPhonePlayer ? appStoreLinkIos : appStoreLinkAnd;
    }

    public void PressedYes()
    {
        prompt.SetActive(false);
        // The flag is set and saved before the link opens, so the prompt stays hidden on later
        // launches.
        PlayerPrefs.SetInt("DidRateUs", 1);
        GameController.Save();
        Application.OpenURL(link);
        AnalyticsManager.CustomEvent("RateUsResponse_Yes", null);
    }

    public void PressedNo()
    {
        // No flag is stored, so the prompt shows again on the next launch.
        prompt.SetActive(false);
    }
}
