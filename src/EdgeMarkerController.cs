/*
 * Keeps a fixed array of edge markers and activates and tints one per player slot when asked.
 * Every half second it moves its first child to the end of the sibling order, so overlapping
 * markers take turns drawing on top.
 */
using UnityEngine;
using UnityEngine.UI;

public class EdgeMarkerController : MonoBehaviour
{
    [SerializeField] private EdgeMarker[] markers;

    private float nextOrderSwap;

    /// <summary>
    /// Set in Awake, so whichever instance wakes last is the one returned.
    /// </summary>
    private static EdgeMarkerController _instance;

    public static EdgeMarkerController Instance
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    private void Update()
    {
        if (Time.time > nextOrderSwap)
        {
            transform.GetChild(0).SetAsLastSibling();
            nextOrderSwap = Time.time + 0.5f;
        }
    }

    public void SetUp(NetworkedPlayer player, int index, Color color)
    {
        // A null player or an index past the array leaves the marker untouched and inactive.
        if (player == null || index >= markers.Length)
        {
            return;
        }
        markers[index].gameObject.SetActive(true);
        markers[index].SetUp(player, color);
    }
}
