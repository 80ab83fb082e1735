using UnityEngine;

/// <summary>
/// A roof that hides itself while the observed player stands under it.
/// </summary>
public class RoofTrigger : MonoBehaviour
{
    public void OnTriggerEnter(Collider other)
    {
        // TODO [11] hide the roof for the observed player
    }

    public void OnTriggerExit(Collider other)
    {
        // TODO [11] show the roof again
    }
}
