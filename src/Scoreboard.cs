using UnityEngine;

/// <summary>
/// The match's scoreboard.
/// </summary>
public class Scoreboard : MonoBehaviour
{
    public enum ScoreType { KILL }
}
