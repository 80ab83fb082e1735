/// <summary>
/// One player's line on the scoreboard: who (a bot by its view id, under the master), its team, its
/// kills and whether it is out.
/// </summary>
public class ScoreboardEntry
{
    public string name;
    public PhotonPlayer player;
    public int aiViewId = -1;
    public int teamId = -1;
    public int kills;
    public bool dead;
}
