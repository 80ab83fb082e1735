/// <summary>
/// One player's line on the scoreboard.
/// </summary>
public class ScoreboardEntry
{
    public int kills;
}
