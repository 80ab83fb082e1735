/*
 * Fills its four texts each time the panel is enabled. XP comes from PlayerPrefs, and wins and
 * kills come from GameController's player stats.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's records: XP, level, online wins and kills.
/// </summary>
public class BestScoresUI : MonoBehaviour
{
    [SerializeField] private Text xpText;
    [SerializeField] private Text levelText;
    [SerializeField] private Text winsText;
    [SerializeField] private Text killsText;

    public void OnEnable()
    {
        int xp = PlayerPrefs.GetInt("highScore", 0);
        xpText.text = xp.ToString();
        // The level is worked out from the stored XP rather than stored itself.
        levelText.text = GameController.XpToLevel(xp).ToString();
        winsText.text = GameController.playerStats.onlineFirstPlaces.ToString();
        killsText.text = GameController.playerStats.onlineKills.ToString();
    }
}
