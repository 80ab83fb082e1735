using UnityEngine;

/// <summary>
/// The trigger of a pickup: registers it with the local player who walks into it. Switched on and
/// off by moving it (origin when on, 1000 units away when off).
/// </summary>
public class WorldPickupTrigger : MonoBehaviour
{
    private WorldPickup pickup;

    /// <summary>Its colliders lead to its pickup (Arena.TryGet...FromCollider).</summary>
    void Awake()
    {
        pickup = GetComponentInParent<WorldPickup>();
        foreach (Collider c in GetComponentsInChildren<Collider>(true))
        {
            ColliderDictionaryManager.Instance.Register<IWorldPickup>(c, pickup);
            if (pickup is AmmoPickup)
                ColliderDictionaryManager.Instance.Register(c, (AmmoPickup)pickup);
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        NetworkedPlayer player = LocalPlayer(other);
        if (player != null)
            pickup.RegisterWithPlayer(player);
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        NetworkedPlayer player = LocalPlayer(other);
        if (player != null)
            pickup.DeregisterWithPlayer(player);
    }

    private static NetworkedPlayer LocalPlayer(Collider other)
    {
        NetworkedPlayer player;
        ColliderDictionaryManager.Instance.TryGet(other, out player);
        return player != null && player.photonView.isMine ? player : null;
    }

    public void Enable()
    {
        transform.localPosition = Vector3.zero;
    }

    public void Disable()
    {
        transform.localPosition = Vector3.one * 1000f;
    }
}
