/// <summary>
/// Bot difficulty for offline matches, from easiest to hardest.
/// </summary>
public enum Difficulty
{
    EASY,
    MEDIUM,
    HARD,
    PRO
}
