using UnityEngine;

/// <summary>
/// The edge of the play area (the zone's circle): what lies inside, and the damage and the wall's
/// sound outside it. The wall object stands on the circle.
/// </summary>
public class PlayAreaWall : MonoBehaviour
{
    // The wall is heard from this far inside the circle.
    private const float soundDistance = 10f;

    public static Vector3 playZoneCenter;

    void LateUpdate()
    {
        ZoneController zone = ZoneController.Instance();
        if (zone != null)
        {
            transform.position = zone.Center(false);
            transform.localScale = Vector3.one * zone.Radius(false) * 2f;
        }
    }

    public static bool IsInArea(Vector3 position, bool safeZoneOnly = false)
    {
        ZoneController zone = ZoneController.Instance();
        return zone == null || FlatDistance(position, zone.Center(safeZoneOnly)) <= zone.Radius(safeZoneOnly);
    }

    public static Vector3 ClosestInside(Vector3 position, bool safeZoneOnly = false)
    {
        if (IsInArea(position, safeZoneOnly))
            return position;
        ZoneController zone = ZoneController.Instance();
        Vector3 center = zone.Center(safeZoneOnly);
        Vector3 offset = position - center;
        offset.y = 0f;
        Vector3 inside = center + offset.normalized * zone.Radius(safeZoneOnly);
        inside.y = position.y;
        return inside;
    }

    /// <summary>Damage a second outside the circle (none inside); the wall's volume, full outside and fading within soundDistance of it.</summary>
    public static void DamageAndVolume(Vector3 position, out float damagePerSecond, out float volume)
    {
        damagePerSecond = 0f;
        volume = 0f;
        ZoneController zone = ZoneController.Instance();
        if (zone == null)
            return;
        float inside = zone.Radius(false) - FlatDistance(position, zone.Center(false));
        volume = 1f - Mathf.Clamp01(inside / soundDistance);
        if (inside < 0f)
            damagePerSecond = zone.DamagePerSecond();
    }

    /// <summary>Whether an effect at this position is worth showing (in AR, only on the table: the map).</summary>
    public static bool ArCullTest(Vector3 position)
    {
        ZoneController zone = ZoneController.Instance();
        return !ArMatchManager.inArMode || zone == null || zone.OnMap(position);
    }

    public static float FlatDistance(Vector3 a, Vector3 b)
    {
        a.y = b.y;
        return Vector3.Distance(a, b);
    }
}
