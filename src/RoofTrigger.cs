using UnityEngine;

/// <summary>
/// A roof that hides itself while the observed player (NetworkedPlayer.observerPlayer) stands under it.
/// </summary>
public class RoofTrigger : MonoBehaviour
{
    [SerializeField] private GameObject roof;

    public void OnTriggerEnter(Collider other)
    {
        if (IsObserver(other))
            roof.SetActive(false);
    }

    public void OnTriggerExit(Collider other)
    {
        if (IsObserver(other))
            roof.SetActive(true);
    }

    private static bool IsObserver(Collider other)
    {
        NetworkedPlayer player;
        return ColliderDictionaryManager.Instance.TryGet(other, out player) && player == NetworkedPlayer.observerPlayer;
    }
}
