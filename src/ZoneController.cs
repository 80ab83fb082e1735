using UnityEngine;

/// <summary>
/// The shrinking play zone of a match: a circle about this object's position, the size of the map
/// at first, which some time after the match starts shrinks toward the safe zone (the last circle,
/// about safeZone). Outside the circle a player takes damage, more as the zone closes.
/// </summary>
public class ZoneController : MonoBehaviour
{
    [SerializeField] private Transform safeZone;
    [SerializeField] private float startRadius = 150f;
    [SerializeField] private float endRadius = 10f;
    [SerializeField] private float shrinkDelay = 60f;
    [SerializeField] private float shrinkTime = 240f;
    [SerializeField] private float minDamagePerSecond = 0.05f;
    [SerializeField] private float maxDamagePerSecond = 0.2f;

    private float startedAt = -1f;
    private bool active;
    private float progress;

    private static ZoneController zoneController;

    public static ZoneController Instance()
    {
        return zoneController;
    }

    void Awake()
    {
        zoneController = this;
        PlayAreaWall.playZoneCenter = Center(true);
    }

    void Update()
    {
        if (active)
            progress = Mathf.InverseLerp(startedAt + shrinkDelay, startedAt + shrinkDelay + shrinkTime, Time.time);
    }

    /// <summary>The match has started: the zone's clock runs.</summary>
    public void StartZone()
    {
        startedAt = Time.time;
        active = true;
    }

    /// <summary>The zone stops where it is and hurts no one (its master is gone).</summary>
    public void DeactivateZone()
    {
        active = false;
    }

    /// <summary>The circle now, or the safe zone's.</summary>
    public Vector3 Center(bool safeZoneOnly)
    {
        Vector3 end = safeZone != null ? safeZone.position : transform.position;
        return safeZoneOnly ? end : Vector3.Lerp(transform.position, end, progress);
    }

    public float Radius(bool safeZoneOnly)
    {
        return safeZoneOnly ? endRadius : Mathf.Lerp(startRadius, endRadius, progress);
    }

    /// <summary>The map: the first circle.</summary>
    public bool OnMap(Vector3 position)
    {
        return PlayAreaWall.FlatDistance(position, transform.position) <= startRadius;
    }

    public float DamagePerSecond()
    {
        return active ? Mathf.Lerp(minDamagePerSecond, maxDamagePerSecond, progress) : 0f;
    }
}
