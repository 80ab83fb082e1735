using UnityEngine;

/// <summary>
/// The match's touch controls: the move stick and the attack stick.
/// </summary>
public class InputManager : MonoBehaviour
{
    public static Vector2 MoveInput()
    {
        // TODO [11] read the move stick
        return Vector2.zero;
    }

    public static Vector2 AttackInput()
    {
        // TODO [11] read the attack stick
        return Vector2.zero;
    }

    public static bool HoldingAttack()
    {
        // TODO [11]
        return false;
    }

    public static bool HoldingAttackStrict()
    {
        // TODO [11]
        return false;
    }

    public static bool AttackDragging()
    {
        // TODO [11]
        return false;
    }
}
