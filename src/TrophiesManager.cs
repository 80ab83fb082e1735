using UnityEngine;

/// <summary>
/// The trophies the player has unlocked, kept in PlayerPrefs "trophyUnlocked".
/// </summary>
public class TrophiesManager : MonoBehaviour
{
    public static int trophyUnlocked;

    void Awake()
    {
        trophyUnlocked = PlayerPrefs.GetInt("trophyUnlocked", 0);
    }
}
