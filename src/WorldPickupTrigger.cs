using UnityEngine;

/// <summary>
/// The trigger of a pickup: registers it with the local player who walks into it. Switched on and
/// off by moving it (origin when on, 1000 units away when off).
/// </summary>
public class WorldPickupTrigger : MonoBehaviour
{
    protected virtual void OnTriggerEnter(Collider other)
    {
        // TODO [13] RegisterWithPlayer for the local player
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        // TODO [13] DeregisterWithPlayer for the local player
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
