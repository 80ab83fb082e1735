using UnityEngine;

/// <summary>
/// The trophies the player has unlocked, kept in PlayerPrefs "trophyUnlocked".
/// </summary>
public class TrophiesManager : MonoBehaviour
{
    public static int trophyUnlocked;

    private static TrophiesManager trophiesManager;

    public static TrophiesManager Instance()
    {
        return trophiesManager;
    }

    void Awake()
    {
        trophiesManager = this;
        trophyUnlocked = PlayerPrefs.GetInt("trophyUnlocked", 0);
    }

    public int GetCurrentTargetXP()
    {
        // TODO [15] the XP of the next trophy
        return 0;
    }

    public int GetTargetXP(int trophy)
    {
        // TODO [15]
        return 0;
    }

    /// <summary>Adds the XP; true when a trophy unlocks (then trophyUnlocked is that trophy).</summary>
    public bool SubmitXP(int xp)
    {
        // TODO [15]
        return false;
    }
}
