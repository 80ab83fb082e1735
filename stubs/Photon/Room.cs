// Stand-in for PUN classic's rooms, players and matchmaking types: a Room here is the in-process
// server's own room (see PhotonNetwork.cs), so what the game sets on it (IsOpen, IsVisible) is
// what later matchmaking sees.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine.StandIn;

public class Room
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly string lobby;
    internal readonly string[] lobbyProperties;
    internal int lastActor;

    internal Room(string name, RoomOptions options, TypedLobby typedLobby)
    {
        Name = name;
        IsOpen = options.isOpen;
        IsVisible = options.isVisible;
        MaxPlayers = options.maxPlayers;
        customProperties = options.customRoomProperties?.Copy() ?? new Hashtable();
        lobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0];
        lobby = typedLobby?.Name ?? "";
    }

    public string Name { get; private set; }
    public bool IsOpen { get; set; }
    public bool IsVisible { get; set; }
    public int MaxPlayers { get; private set; }
    public int PlayerCount { get { return players.Count; } }
    public Hashtable customProperties { get; private set; }

    /// <summary>Room for the joining player and the other users of its party.</summary>
    internal bool HasSlots(string[] expectedUsers)
    {
        int party = 1 + (expectedUsers ?? new string[0]).Count(u => u != PhotonNetwork.player.UserId);
        return MaxPlayers == 0 || PlayerCount + party <= MaxPlayers;
    }

    /// <summary>Random matchmaking: open, visible, in the lobby, with room, and equal on each expected
    /// property, which must be one the lobby lists.</summary>
    internal bool Matches(Hashtable expected, byte expectedMaxPlayers, TypedLobby typedLobby, string[] expectedUsers)
    {
        return IsOpen && IsVisible && lobby == (typedLobby?.Name ?? "") && HasSlots(expectedUsers)
            && (expectedMaxPlayers == 0 || MaxPlayers == expectedMaxPlayers)
            && (expected == null || expected.All(p => lobbyProperties.Contains(p.Key) && customProperties.ContainsKey(p.Key) && Equals(customProperties[p.Key], p.Value)));
    }
}

public class RoomOptions
{
    public bool isOpen = true;
    public bool isVisible = true;
    public byte maxPlayers;
    public Hashtable customRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
    public bool PublishUserId;

    public bool IsOpen { get { return isOpen; } set { isOpen = value; } }
    public bool IsVisible { get { return isVisible; } set { isVisible = value; } }
    public byte MaxPlayers { get { return maxPlayers; } set { maxPlayers = value; } }
}

public enum LobbyType : byte { Default }

public class TypedLobby
{
    public string Name;

    public TypedLobby(string name, LobbyType type) { Name = name; }
}

public enum MatchmakingMode : byte { FillRoom }

public class PhotonPlayer
{
    public string NickName { get; set; } = "";
    public int ID { get; internal set; } = -1;
    public string UserId { get; internal set; }
    internal OtherClient client;
    public Hashtable customProperties { get; } = new Hashtable();
    public bool isMasterClient { get { return PhotonNetwork.masterClient == this; } }
    // The one client runs in this process: it is never inactive and its round trip takes no time.
    public bool isIdle { get { return false; } }
    public int ping { get { return 0; } }
}

public class AuthenticationValues
{
    public string UserId { get; set; }
}

public static class ErrorCode
{
    public const int GameIdAlreadyExists = 32766;
    public const int GameFull = 32765;
    public const int GameClosed = 32764;
    public const int NoRandomMatchFound = 32760;
    public const int GameDoesNotExist = 32758;
}

public enum ConnectionState { Disconnected, Connecting, Connected, InitializingApplication }

public enum CloudRegionCode { none }
