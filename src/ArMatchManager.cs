using UnityEngine;

/// <summary>
/// The AR match: whether the game is in AR mode, and whether play is frozen while players line up
/// their devices.
/// </summary>
public class ArMatchManager : MonoBehaviour
{
    public static bool inArMode;
    public static bool freeze;

    public static ArMatchManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }
}
