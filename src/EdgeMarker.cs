/*
 * Pins a UI marker to the canvas edge in the direction of a tracked player who is off screen.
 * Otherwise it moves the marker to its local origin, which also happens when there is no observer
 * or the player is unset or dead. Each frame the player's offset from the followed target is
 * capped at 20 units, projected, clamped into the viewport and mapped onto the canvas rectangle.
 */
using UnityEngine;
using UnityEngine.UI;

public class EdgeMarker : MonoBehaviour
{
    private NetworkedPlayer player;
    private RectTransform canvasRect;
    private FollowPlayer followPlayer;
    private void Start()
    {
        canvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        followPlayer = FollowPlayer.Instance();
    }

    public void SetUp(NetworkedPlayer player, Color color)
    {
        this.player = player;
        GetComponent<UnityEngine.UI.Image>().color = color;
    }

    private Vector3 viewportPt;
    private bool outside = false;
    private Vector3 diff;
    private void Update()
    {
        outside = false;

        if (NetworkedPlayer.observerPlayer == null || player == null || player.isDead)
        {
            transform.localPosition = Vector3.zero;
            return;
        }

        diff = player.transform.position - followPlayer.transform.position;
        // A far player is projected as the point 20 units from the followed target toward them.
        // For example, a player 50 units east projects from the point 20 units east.
        if (diff.magnitude > 20f)
        {
            viewportPt = Camera.main.WorldToViewportPoint(followPlayer.transform.position + diff.normalized * 20f);
        } else
        {
            viewportPt = Camera.main.WorldToViewportPoint(player.transform.position);
        }
        // Behind the camera the projection comes out mirrored through the centre and may fall on
        // screen: it is turned back and pushed out along the same line to the edge.
        if (viewportPt.z < 0)
        {
            Vector2 away = new Vector2(0.5f - viewportPt.x, 0.5f - viewportPt.y);
            // Scales the direction so that its larger component is 0.5, which places it on the
            // viewport border. For example, (0.2, -0.1) becomes (0.5, -0.25). The 0.001 floor
            // prevents a division by zero at the exact centre.
            away *= 0.5f / Mathf.Max(Mathf.Max(Mathf.Abs(away.x), Mathf.Abs(away.y)), 0.001f);
            viewportPt = new Vector3(0.5f + away.x, 0.5f + away.y, viewportPt.z);
            outside = true;
        }

        if (viewportPt.x < 0 || viewportPt.x > 1)
        {
            viewportPt.x = Mathf.Clamp01(viewportPt.x);
            outside = true;
        }
        if (viewportPt.y < 0 || viewportPt.y > 1)
        {
            viewportPt.y = Mathf.Clamp01(viewportPt.y);
            outside = true;
        }

        if (outside)
        {
            // Viewport 0..1 maps linearly across the canvas rect, so x = 0.5 lands midway between
            // xMin and xMax.
            transform.localPosition = new Vector3(
                       Mathf.Lerp(canvasRect.rect.xMin, canvasRect.rect.xMax, viewportPt.x),
                       Mathf.Lerp(canvasRect.rect.yMin, canvasRect.rect.yMax, viewportPt.y),
                       0);
        } else
        {
            transform.localPosition = Vector3.zero;
        }
    }
}
