using UnityEngine;

/// <summary>
/// The edge of the play area: what lies inside, and the damage and sound outside it.
/// </summary>
public class PlayAreaWall : MonoBehaviour
{
    public static Vector3 playZoneCenter;

    public static bool IsInArea(Vector3 position, bool safeZoneOnly = false)
    {
        // TODO [11]
        return true;
    }

    public static Vector3 ClosestInside(Vector3 position, bool safeZoneOnly = false)
    {
        // TODO [11]
        return position;
    }

    public static void DamageAndVolume(Vector3 position, out float damagePerSecond, out float volume)
    {
        // TODO [11] damage and wall sound outside the area
        damagePerSecond = 0f;
        volume = 0f;
    }

    /// <summary>Whether an effect at this position is worth showing (in AR, only on the table).</summary>
    public static bool ArCullTest(Vector3 position)
    {
        // TODO [11] AR bounds
        return true;
    }
}
