using UnityEngine;

/// <summary>
/// Counts progress toward each mission goal, kept in PlayerPrefs "mission_GOAL".
/// </summary>
public class MissionsManager : MonoBehaviour
{
    private static MissionsManager missionsManager;

    public static MissionsManager Instance()
    {
        return missionsManager;
    }

    void Awake()
    {
        missionsManager = this;
    }

    public void ProgressMissions(MissionGoal goal, int amount = 1)
    {
        string key = "mission_" + goal;
        PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + amount);
    }

    /// <summary>An item equipped counts one toward its goal, whatever its rarity.</summary>
    public void EquippedItem(MissionGoal goal, Rarity rarity, int id)
    {
        ProgressMissions(goal);
    }
}
