using UnityEngine;

/// <summary>
/// The local player's indicators: the ring under it, the aim guide and the laser.
/// </summary>
public class PlayerIndicators : MonoBehaviour
{
    public static NetworkedPlayer myPlayer;

    public static void SetDefaultIndicatorsPosition(Vector3 position)
    {
        // TODO [11]
    }

    public static void SetSelfVisibility(bool visible)
    {
        // TODO [11]
    }

    public static void SetAimVisibility(bool visible)
    {
        // TODO [11]
    }

    public static void SetLaserVisibility(bool visible)
    {
        // TODO [11]
    }
}
