using UnityEngine;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;

/// <summary>
/// A party of friends before a match. The party's lobby is a chat channel: each member publishes
/// its friend id there, and the party's games expect the other members.
/// </summary>
public class LobbyManager : MonoBehaviour, IChatClientListener
{
    // A party fills at most a squad.
    private const int partyCapacity = 4;

    [Serializable]
    public class GameLobbyInfo
    {
        public string id;
        public int capacity;
        public string playerName;
    }

    public class GameLobby
    {
        public string id;
        public List<string> players = new List<string>();
    }

    // The other members of this player's party, null without one.
    public static string[] expectedUsers;

    private GameLobby gameLobby;

    private static LobbyManager lobbyManager;

    public static LobbyManager Instance()
    {
        return lobbyManager;
    }

    void Awake()
    {
        lobbyManager = this;
    }

    void Start()
    {
        NetworkManagerWiz.Instance().lobbyManager = this;
    }

    /// <summary>
    /// A party's games are for the party alone.
    /// </summary>
    public bool InviteOnly()
    {
        return gameLobby != null;
    }

    /// <summary>
    /// Tells the party this player is in it, and friends that the party can be joined.
    /// </summary>
    public void ForceLobbyStateChanged()
    {
        if (gameLobby == null)
            return;

        NetworkManagerWiz.Instance().PublishMessage(gameLobby.id, PlayerPrefs.GetString("friendId"));

        GameLobbyInfo info = new GameLobbyInfo();
        info.id = gameLobby.id;
        info.capacity = partyCapacity;
        info.playerName = PlayerPrefs.GetString("playerName");
        NetworkManagerWiz.Instance().UpdateStatus(info);
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
        // AR mode's channel is no party.
        if (ArMatchManager.inArMode)
            return;

        for (int i = 0; i < channels.Length; i++)
        {
            if (results[i])
            {
                gameLobby = new GameLobby();
                gameLobby.id = channels[i];
                gameLobby.players.Add(PlayerPrefs.GetString("friendId"));
                ForceLobbyStateChanged();
            }
        }
    }

    /// <summary>
    /// A member not seen before joins the party, and is answered so that it knows this player too.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        if (gameLobby == null || channelName != gameLobby.id)
            return;

        bool joined = false;
        foreach (string sender in senders)
        {
            if (!gameLobby.players.Contains(sender))
            {
                gameLobby.players.Add(sender);
                joined = true;
            }
        }

        if (joined)
        {
            List<string> others = new List<string>(gameLobby.players);
            others.Remove(PlayerPrefs.GetString("friendId"));
            expectedUsers = others.ToArray();
            ForceLobbyStateChanged();
        }
    }

    public void OnUnsubscribed(string[] channels)
    {
        if (gameLobby != null && Array.IndexOf(channels, gameLobby.id) >= 0)
            LeaveLobby();
    }

    public void OnDisconnected()
    {
        LeaveLobby();
    }

    private void LeaveLobby()
    {
        gameLobby = null;
        expectedUsers = null;
    }

    public void DebugReturn(DebugLevel level, string message)
    {
    }

    public void OnConnected()
    {
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
    }
}
