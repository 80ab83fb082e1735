using UnityEngine;

/// <summary>
/// The highlight that makes a pickup visible from afar.
/// </summary>
public class PickupVisibility : MonoBehaviour
{
}
