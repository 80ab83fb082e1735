using UnityEngine;

/// <summary>
/// The panels a new player sees before the first menu; closing them opens the main menu for good.
/// </summary>
public class TutorialPanels : MonoBehaviour
{
    [SerializeField] private GameObject panels;

    private static TutorialPanels tutorialPanels;

    public static TutorialPanels Instance()
    {
        return tutorialPanels;
    }

    void Awake()
    {
        tutorialPanels = this;
    }

    public void OpenTutorialPanels()
    {
        panels.SetActive(true);
    }

    public void CloseTutorialPanels()
    {
        panels.SetActive(false);
        PlayerPrefs.SetInt("SawTutorialPanels", 1);
        MenusManager.Instance().OpenMenu(MenuType.START);
    }
}
