/// <summary>
/// What a mission counts.
/// </summary>
public enum MissionGoal
{
    COINS,
    XP,
    HEALS,
    EQUIP_HEALTH,
    GEAR_SCORE,
    WIN_ONLINE,
    WIN_EASY,
    WIN_MEDIUM,
    WIN_HARD,
    WIN_PRO
}
