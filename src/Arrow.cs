using UnityEngine;

/// <summary>
/// The arrow on the HUD pointing toward the play zone: shown at the screen's edge, turned toward
/// the safe zone, while the local player is outside the zone.
/// </summary>
public class Arrow : MonoBehaviour
{
    // How far from the screen's centre the arrow stands, as a share of the screen's half size.
    private const float edge = 0.85f;

    [SerializeField] private GameObject arrow;

    private static Arrow instance;

    public static Arrow Instance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
    }

    void LateUpdate()
    {
        FixScreenPositioning();
    }

    public void FixScreenPositioning()
    {
        NetworkedPlayer me = NetworkedPlayer.myPlayer;
        Camera camera = Camera.main;
        bool show = camera != null && me != null && me.IsAlive() && !PlayAreaWall.IsInArea(me.transform.position);
        arrow.SetActive(show);
        if (!show)
            return;
        Vector3 viewport = camera.WorldToViewportPoint(PlayAreaWall.playZoneCenter);
        Vector2 direction = new Vector2(viewport.x - 0.5f, viewport.y - 0.5f) * (viewport.z < 0f ? -1f : 1f);
        direction = direction.normalized;
        arrow.transform.position = new Vector3(Screen.width * (0.5f + direction.x * edge * 0.5f), Screen.height * (0.5f + direction.y * edge * 0.5f), 0f);
        arrow.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
    }
}
