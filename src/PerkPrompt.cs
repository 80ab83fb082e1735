using UnityEngine;

/// <summary>
/// Offers a bonus gun for a rewarded video.
/// </summary>
public class PerkPrompt : MonoBehaviour
{
    private static PerkPrompt perkPrompt;

    public static PerkPrompt Instance()
    {
        return perkPrompt;
    }

    void Awake()
    {
        perkPrompt = this;
    }

    public void RewardWithBonusGun()
    {
        // TODO [17] the POWER_UP reward
    }
}
