using UnityEngine;

/// <summary>
/// The settings window.
/// </summary>
public class SettingsMenu : MonoBehaviour
{
}
