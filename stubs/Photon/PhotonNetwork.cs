// Stand-in for PUN classic's PhotonNetwork: a plain in-process game server with one client, this
// one, and the other clients a test plays (OtherClient.cs). Connecting succeeds after a frame; the
// server keeps the rooms (until Engine.Reset, as with a long empty-room time to live) and matches
// them by their lobby properties; a room's master is its first player, this client in a room it
// made. Answers arrive on the frame after a call (at once in offline mode, as in PUN) and go by name
// to every MonoBehaviour, as the callbacks of PUN do.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.StandIn;

public static class PhotonNetwork
{
    const float serializeInterval = 0.1f;
    static readonly List<Action> replies = new List<Action>();
    internal static readonly List<Room> rooms = new List<Room>();
    static readonly List<GameObject> instantiated = new List<GameObject>();
    static ConnectionState state;
    static bool offline;
    static int lastViewId;
    static float nextSerialize;

    public static AuthenticationValues AuthValues;
    public static string gameVersion;
    /// <summary>
    /// Only stored here and never read; in PUN the connection is kept this many seconds after the
    /// application is paused and then dropped.
    /// </summary>
    public static float BackgroundTimeout;
    public static bool isMessageQueueRunning;
    public static PhotonPlayer player { get; private set; }
    public static Room room { get; private set; }
    public static bool insideLobby { get; private set; }

    static PhotonNetwork()
    {
        Engine.Hook(Engine.Phase.Update, Service);
        Engine.Hook(Engine.Phase.Reset, Clear);
        Clear();
    }

    static void Clear()
    {
        replies.Clear(); rooms.Clear(); instantiated.Clear();
        state = ConnectionState.Disconnected;
        offline = insideLobby = false;
        room = null;
        player = new PhotonPlayer();
        AuthValues = null; gameVersion = null; BackgroundTimeout = 60f;
        isMessageQueueRunning = true;
        lastViewId = 0; nextSerialize = 0f;
    }

    public static ConnectionState connectionState { get { return offline ? ConnectionState.Connected : state; } }
    public static bool connected { get { return connectionState == ConnectionState.Connected; } }
    /// <summary>
    /// The same as connected here; in PUN it is false while the client is moving between servers,
    /// as when it joins or leaves a room.
    /// </summary>
    public static bool connectedAndReady { get { return connected; } }
    public static bool inRoom { get { return room != null; } }
    public static PhotonPlayer masterClient { get { return offline ? player : inRoom ? room.players[0] : null; } }
    public static bool isMasterClient { get { return masterClient == player; } }
    public static PhotonPlayer[] playerList { get { return room != null ? room.players.ToArray() : new PhotonPlayer[0]; } }
    public static string playerName { get { return player.NickName; } set { player.NickName = value; } }
    /// <summary>
    /// Always none here; in PUN it gives the region of the cloud the client is connected to.
    /// </summary>
    public static CloudRegionCode CloudRegion { get { return CloudRegionCode.none; } }
    public static int countOfPlayers { get { return state != ConnectionState.Connected ? 0 : rooms.Sum(r => r.PlayerCount) + (inRoom ? 0 : 1); } }
    /// <summary>
    /// This process's clock since start-up here; in PUN it is the server's time, synchronised
    /// between the clients of a room.
    /// </summary>
    public static double time { get { return Time.realtimeSinceStartup; } }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && state != ConnectionState.Disconnected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            LeaveLocally();
            insideLobby = false;
            offline = value;
            Callback(value ? "OnConnectedToMaster" : "OnDisconnectedFromPhoton");
        }
    }

    public static bool ConnectUsingSettings(string version)
    {
        if (offline) offlineMode = false;
        if (state != ConnectionState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed: can only connect while disconnected (now " + state + ").");
            return false;
        }
        gameVersion = version;
        state = ConnectionState.Connecting;
        Later(() =>
        {
            state = ConnectionState.Connected;
            player.UserId = string.IsNullOrEmpty(AuthValues?.UserId) ? Guid.NewGuid().ToString() : AuthValues.UserId;
            Callback("OnConnectedToPhoton");
            Callback("OnConnectedToMaster");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (offline) { offlineMode = false; return; }
        if (state == ConnectionState.Disconnected) return;
        replies.Clear();
        LeaveLocally();
        insideLobby = false;
        state = ConnectionState.Disconnected;
        Later(() => Callback("OnDisconnectedFromPhoton"));
    }

    public static bool JoinLobby()
    {
        if (!Ready("JoinLobby", false)) return false;
        Later(() =>
        {
            insideLobby = true;
            Callback("OnJoinedLobby");
        });
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
    {
        if (!Ready("CreateRoom", true)) return false;
        Later(() =>
        {
            if (Find(roomName) != null)
                Callback("OnPhotonCreateRoomFailed", Fail(ErrorCode.GameIdAlreadyExists, "A game with this name exists already."));
            else
                Create(roomName, roomOptions, typedLobby);
        });
        return true;
    }

    public static bool JoinRoom(string roomName, string[] expectedUsers = null)
    {
        if (!Ready("JoinRoom", true)) return false;
        Later(() =>
        {
            if (offline) Create(roomName, null, null);
            else Join(Find(roomName), expectedUsers);
        });
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
    {
        if (!Ready("JoinOrCreateRoom", true)) return false;
        Later(() =>
        {
            Room found = Find(roomName);
            if (found == null) Create(roomName, roomOptions, typedLobby);
            else Join(found, expectedUsers);
        });
        return true;
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (!Ready("JoinRandomRoom", true)) return false;
        Later(() =>
        {
            if (offline) { Create("offline room", null, null); return; }
            Room found = rooms.FirstOrDefault(r => r.Matches(expectedCustomRoomProperties, expectedMaxPlayers, typedLobby, expectedUsers));
            if (found == null) Callback("OnPhotonRandomJoinFailed", Fail(ErrorCode.NoRandomMatchFound, "No match found"));
            else Enter(found);
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (room == null) return false;
        LeaveLocally();
        Later(() =>
        {
            Callback("OnLeftRoom");
            if (!offline) Callback("OnConnectedToMaster");
        });
        return true;
    }

    /// <summary>
    /// Only this client's copy changes here and no OnPhotonPlayerPropertiesChanged callback
    /// follows; in PUN the properties go to the server and the room's clients are told of the
    /// change.
    /// </summary>
    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        if (customProperties == null) { player.customProperties.Clear(); return; }
        foreach (KeyValuePair<object, object> p in customProperties)
            if (p.Value == null) player.customProperties.Remove(p.Key);
            else player.customProperties[p.Key] = p.Value;
    }

    /// <summary>Instantiates a prefab the host registered, its PhotonViews owned by this client before anything wakes.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        // The group is ignored here; in PUN it is the interest group the instantiation is sent in.
        return Instantiate(prefabName, position, rotation, player);
    }

    internal static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, PhotonPlayer owner)
    {
        GameObject prefab = Engine.Prefab(prefabName);
        if (room == null || prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + (room == null ? ". Client should be in a room." : ". It is not registered."));
            return null;
        }
        GameObject go = Engine.CloneHierarchy(prefab, null, true, position, rotation, root =>
        {
            if (root.GetComponent<PhotonView>() == null) root.AddComponent<PhotonView>();
            foreach (PhotonView view in root.GetComponentsInChildren<PhotonView>(true))
            {
                view.viewID = NextViewId();
                view.ownerId = owner.ID;
            }
        });
        instantiated.Add(go);
        return go;
    }

    // Everything is delivered at once, and the server's clock is this process's.
    public static void SendOutgoingCommands() { }

    public static void FetchServerTimestamp() { }

    internal static int NextViewId() { return ++lastViewId; }

    // ---- the server's side ----

    static bool Ready(string operation, bool outsideRoom)
    {
        if (connected && !(outsideRoom && inRoom)) return true;
        Debug.LogError(operation + " failed: the client is " + (connected ? "in a room." : "not connected."));
        return false;
    }

    internal static void Later(Action reply)
    {
        if (offline) reply();
        else replies.Add(reply);
    }

    internal static void Callback(string name, object arg = null) { Engine.SendToAll(name, arg); }

    static object[] Fail(int code, string message) { return new object[] { (short)code, message }; }

    static Room Find(string name) { return name == null || offline ? null : rooms.FirstOrDefault(r => r.Name == name); }

    static void Create(string name, RoomOptions options, TypedLobby typedLobby)
    {
        var created = new Room(name ?? Guid.NewGuid().ToString(), options ?? new RoomOptions(), typedLobby);
        if (!offline) rooms.Add(created);
        Enter(created, "OnCreatedRoom");
    }

    static void Join(Room found, string[] expectedUsers)
    {
        int code = found == null ? ErrorCode.GameDoesNotExist : !found.IsOpen ? ErrorCode.GameClosed : !found.HasSlots(expectedUsers) ? ErrorCode.GameFull : 0;
        if (code != 0) Callback("OnPhotonJoinRoomFailed", Fail(code, "Joining " + found?.Name + " failed."));
        else Enter(found);
    }

    static void Enter(Room joined, string first = null)
    {
        room = joined;
        insideLobby = false;
        player.ID = ++joined.lastActor;
        joined.players.Add(player);
        if (first != null) Callback(first);
        Callback("OnJoinedRoom");
    }

    /// <summary>Leaving a room destroys what this client instantiated in it.</summary>
    static void LeaveLocally()
    {
        if (room == null) return;
        room.players.Remove(player);
        room = null;
        player.ID = -1;
        foreach (GameObject go in instantiated) if (go != null) UnityEngine.Object.Destroy(go);
        instantiated.Clear();
    }

    static void Service()
    {
        if (!isMessageQueueRunning) return;
        for (int n = replies.Count; n > 0 && replies.Count > 0; n--)
        {
            Action reply = replies[0];
            replies.RemoveAt(0);
            reply();
        }
        if (room == null || Time.realtimeSinceStartup < nextSerialize) return;
        nextSerialize = Time.realtimeSinceStartup + serializeInterval;
        foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
            if (view.isMine) view.Serialize(new PhotonStream(true));
    }
}
