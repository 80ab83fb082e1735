/*
 * Each time the object is enabled, sets the attached Text to one localized string for Classic or
 * AR games and another for other game types.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitGamePrompt : MonoBehaviour
{
    private void OnEnable()
    {
        if (MatchManager.Instance().gameType == GameType.Classic || MatchManager.Instance().gameType == GameType.AR) GetComponent<Text>().text = Localizer.String("gr_173", false);
        else GetComponent<Text>().text = Localizer.String("gr_314", false);
    }
}
