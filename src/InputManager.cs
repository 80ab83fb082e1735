using UnityEngine;

/// <summary>
/// The match's touch controls: the move stick ("Horizontal", "Vertical") and the attack stick
/// ("AimHorizontal", "AimVertical"), which is held ("Fire1") to attack where the player aims and
/// dragged to aim by hand.
/// </summary>
public class InputManager : MonoBehaviour
{
    // A drag shorter than this is a touch of the stick, not an aim.
    private const float dragDeadZone = 0.2f;
    // A hold shorter than this is a tap, which attacks once.
    private const float tapTime = 0.2f;

    private static float holdStart = -1f;

    void Update()
    {
        if (!HoldingAttack())
        {
            if (holdStart >= 0f && Time.time - holdStart < tapTime && NetworkedPlayer.myPlayer != null)
                NetworkedPlayer.myPlayer.FireOneOffAttack();
            holdStart = -1f;
        }
        else if (holdStart < 0f)
            holdStart = Time.time;
    }

    public static Vector2 MoveInput()
    {
        return Stick("Horizontal", "Vertical");
    }

    public static Vector2 AttackInput()
    {
        Vector2 aim = Stick("AimHorizontal", "AimVertical");
        return aim.magnitude > dragDeadZone ? aim : Vector2.zero;
    }

    public static bool HoldingAttack()
    {
        return Input.GetButton("Fire1") || AttackDragging();
    }

    /// <summary>Held past a tap, or dragged.</summary>
    public static bool HoldingAttackStrict()
    {
        return AttackDragging() || (HoldingAttack() && holdStart >= 0f && Time.time - holdStart >= tapTime);
    }

    public static bool AttackDragging()
    {
        return AttackInput() != Vector2.zero;
    }

    private static Vector2 Stick(string x, string y)
    {
        Vector2 v = new Vector2(Input.GetAxis(x), Input.GetAxis(y));
        return v.magnitude > 1f ? v.normalized : v;
    }
}
