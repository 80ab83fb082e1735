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

    // Start is called before the first frame update
    void Start()
    {
        link = Application.platform == RuntimePlatform.IPhonePlayer ? appStoreLinkIos : appStoreLinkAnd;
    }

    public void PressedYes()
    {
        prompt.SetActive(false);
        PlayerPrefs.SetInt("DidRateUs", 1);
        GameController.Save();
        Application.OpenURL(link);
        AnalyticsManager.CustomEvent("RateUsResponse_Yes", null);
    }

    public void PressedNo()
    {
        prompt.SetActive(false);
    }
}
