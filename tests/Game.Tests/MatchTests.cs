using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The match core: the local player from the menu's matchmaking to the end of its match.</summary>
public class MatchTests
{
    static NetworkedPlayer Me { get { return MatchWorld.Me; } }

    [Fact]
    public void AQuickMatchMakesTheLocalPlayerWhoSpawnsAtASpawnPointAndMoves()
    {
        MatchWorld.StartSolo();
        Assert.Empty(Engine.exceptions);
        Assert.NotNull(Me.GetBody());
        Assert.Equal(PlayerPrefs.GetString("playerName"), Me.name);
        Assert.Equal(40f, new Vector2(Me.transform.position.x, Me.transform.position.z).magnitude, 3);
        Vector3 start = Me.transform.position;
        MatchWorld.Move(1f, 0f);
        Engine.RunFor(1f);
        MatchWorld.Move(0f, 0f);
        Assert.InRange(Me.transform.position.x - start.x, 8f, 10.5f);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void InADuoMatchThePlayerJoinsATeam()
    {
        MatchWorld.StartDuo();
        Assert.Equal(0, Me.teamId);
        Assert.Equal(0, NetworkedPlayer.myTeam);
        Assert.Equal(1, MatchWorld.Match.RemainingTeams());
    }

    [Fact]
    public void TheTutorialSpawnsThePlayerAtOnce()
    {
        MatchWorld.StartTutorial();
        Assert.True(MatchManager.isInTutorial);
        Assert.Empty(Engine.exceptions);
    }
}
