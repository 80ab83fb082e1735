using UnityEngine;

/// <summary>
/// The trophies the player unlocks with XP (the total in PlayerPrefs "highScore"). trophyUnlocked, kept
/// in PlayerPrefs "trophyUnlocked", is the last one unlocked; trophy 0, at no XP, is where everyone starts.
/// </summary>
public class TrophiesManager : MonoBehaviour
{
    public static int trophyUnlocked;

    // The XP at which each trophy unlocks.
    public static readonly int[] targetXP = { 0, 500, 1500, 3500, 7000, 12000 };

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

    /// <summary>The XP of the next trophy (of the last one once all are unlocked).</summary>
    public int GetCurrentTargetXP()
    {
        return GetTargetXP(Mathf.Min(trophyUnlocked + 1, targetXP.Length - 1));
    }

    public int GetTargetXP(int trophy)
    {
        return targetXP[trophy];
    }

    /// <summary>
    /// XP just earned, already in the player's total; true when the total reaches the next trophy, which
    /// is then trophyUnlocked.
    /// </summary>
    public bool SubmitXP(int xp)
    {
        if (xp <= 0 || trophyUnlocked >= targetXP.Length - 1 || PlayerPrefs.GetInt("highScore", 0) < GetCurrentTargetXP())
            return false;
        trophyUnlocked++;
        PlayerPrefs.SetInt("trophyUnlocked", trophyUnlocked);
        return true;
    }
}
