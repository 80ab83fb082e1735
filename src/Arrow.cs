using UnityEngine;

/// <summary>
/// The arrow on the HUD pointing toward the play zone.
/// </summary>
public class Arrow : MonoBehaviour
{
    private static Arrow arrow;

    public static Arrow Instance()
    {
        return arrow;
    }

    void Awake()
    {
        arrow = this;
    }

    public void FixScreenPositioning()
    {
        // TODO [11]
    }
}
