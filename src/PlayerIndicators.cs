using UnityEngine;

/// <summary>
/// The local player's indicators: the ring under it, the aim guide and the laser. They stand where
/// the player will spawn until it has, then under the player.
/// </summary>
public class PlayerIndicators : MonoBehaviour
{
    public static NetworkedPlayer myPlayer;

    [SerializeField] private GameObject selfIndicator;
    [SerializeField] private GameObject aimIndicator;
    [SerializeField] private GameObject laserIndicator;

    private static PlayerIndicators indicators;

    void Awake()
    {
        indicators = this;
    }

    void LateUpdate()
    {
        if (myPlayer != null && myPlayer.IsAlive())
            transform.position = myPlayer.transform.position;
    }

    public static void SetDefaultIndicatorsPosition(Vector3 position)
    {
        if (indicators != null)
            indicators.transform.position = position;
    }

    public static void SetSelfVisibility(bool visible)
    {
        if (indicators != null)
            indicators.selfIndicator.SetActive(visible);
    }

    public static void SetAimVisibility(bool visible)
    {
        if (indicators != null)
            indicators.aimIndicator.SetActive(visible);
    }

    public static void SetLaserVisibility(bool visible)
    {
        if (indicators != null)
            indicators.laserIndicator.SetActive(visible);
    }
}
