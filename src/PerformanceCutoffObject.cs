using UnityEngine;

/// <summary>
/// Shows the high or the low quality version of an object, as the quality preset asks.
/// </summary>
public class PerformanceCutoffObject : MonoBehaviour
{
    public static bool useLowQualityObjects;

    [SerializeField] private GameObject highQuality;
    [SerializeField] private GameObject lowQuality;

    void OnEnable()
    {
        highQuality.SetActive(!useLowQualityObjects);
        lowQuality.SetActive(useLowQualityObjects);
    }
}
