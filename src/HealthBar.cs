using UnityEngine;

/// <summary>
/// A player's health bar over its head: it stays above its target.
/// </summary>
public class HealthBar : MonoBehaviour
{
    private Transform target;

    public void SetTarget(Transform target)
    {
        this.target = target;
    }

    void LateUpdate()
    {
        if (target != null)
            transform.position = target.position + Vector3.up * 0.5f;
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
