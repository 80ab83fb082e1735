using UnityEngine;

/// <summary>
/// A player's health bar over its head.
/// </summary>
public class HealthBar : MonoBehaviour
{
    public void SetTarget(Transform target)
    {
        // TODO [11] follow the target
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
}
