using UnityEngine;

/// <summary>
/// The shrinking play zone of a match.
/// </summary>
public class ZoneController : MonoBehaviour
{
    private static ZoneController zoneController;

    public static ZoneController Instance()
    {
        return zoneController;
    }

    void Awake()
    {
        zoneController = this;
    }

    public void DeactivateZone()
    {
        // TODO [11] stop the zone
    }
}
