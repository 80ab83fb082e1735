using UnityEngine;

/// <summary>
/// A weapon's laser sight; hidden on models shown in pickups and HUD slots.
/// </summary>
public class LaserPointer : MonoBehaviour
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
