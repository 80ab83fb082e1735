/*
 * Keeps one persistent object that runs the Photon realtime connection, the Photon Chat client and
 * a friends list stored in PlayerPrefs. The friend data has three parts: the id list and
 * pending-notify list in FriendsList, the per-friend FriendStatus cache in friendStatuses, and the
 * friendsToAdd queue. Update drains that queue into the chat client and sends our own status to
 * friends who have not yet been told about it. Each player's presence travels as a JSON
 * FriendStatus in the chat online-status message. Matchmaking calls (DoTutorial, JoinRandomGame,
 * JoinGame) first pass through an offline/stealth check, then either defer themselves into
 * onConnect until OnJoinedLobby or create or join a room. OnJoinedRoom then pauses the Photon
 * message queue, loads the level from the room's "map" property and resumes the queue a couple of
 * frames after loading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon;
using ExitGames.Client.Photon.Chat;
using VoxelBusters.NativePlugins;
using ExitGames.Client.Photon;
using System;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class NetworkManagerWiz : PunBehaviour, IChatClientListener
{
    /// <summary>
    /// Listeners receive the manager's own friendStatuses dictionary rather than a copy, so any
    /// change a listener makes also changes the stored statuses.
    /// </summary>
    public delegate void friendStatusesDelegate(Dictionary<string, FriendStatus> statuses);
    public static friendStatusesDelegate onFriendStatusesChanged;

    /// <summary>
    /// Set in Awake, so Instance() returns null before any Awake has run; if several objects carry
    /// this component, the last one to wake replaces the others.
    /// </summary>
    private static NetworkManagerWiz networkManager;

    public static NetworkManagerWiz Instance()
    {
        return networkManager;
    }

    [SerializeField]
    private string gameVersion = "0.1";
    /// <summary>
    /// The version string actually passed to ConnectUsingSettings and checked after connecting; it
    /// can differ from gameVersion when cross-play is off or SplitPlay has changed it.
    /// </summary>
    private string splitPlayGameVersion;

    /// <summary>
    /// With cross-play on this returns the raw serialized version. Otherwise it returns the split
    /// version, so friends' gameVersion values only match players on the same split.
    /// </summary>
    public string GameVersion()
    {
        if (ServerSideSettings.CurrentSettings().crossPlay)
            return gameVersion;
        else
            return splitPlayGameVersion;
    }

    /// <summary>
    /// The property table of the most recent room this object created. OnJoinedRoom reads it
    /// instead of room.customProperties when IsInOfflineMode() is true.
    /// </summary>
    private Hashtable offlineCustomProperties;

    private ChatClient chatClient;
    private FriendsList friendsList;
    /// <summary>
    /// Ids waiting to be registered with the chat client through AddFriends. Update retries them
    /// until the client accepts them, and OnConnected queues the whole list again on every chat
    /// connection.
    /// </summary>
    private List<string> friendsToAdd = new List<string>();
    /// <summary>
    /// The last known status of each friend, keyed by friend id. Each entry is also persisted as
    /// JSON under "friendStatus:&lt;id&gt;" so it survives restarts.
    /// </summary>
    private Dictionary<string, FriendStatus> friendStatuses = new Dictionary<string, FriendStatus>();

    /// <summary>
    /// The time of the next chat housekeeping pass in Update: 5 seconds after a pass that had chat
    /// ready, or 0.5 seconds after a frame where chat was not ready.
    /// </summary>
    private float nextChatUpdate;
    private const float chatUpdatePeriod = 5f;
    private bool addedFriends;

    void Awake()
    {
        // Example: with gameVersion "0.1" and cross-play off, the split version becomes "0.1and";
        // with cross-play on it stays "0.1".
        splitPlayGameVersion = gameVersion;
        if(!ServerSideSettings.CurrentSettings().crossPlay)
            splitPlayGameVersion = string.Format("{0}and", gameVersion);

        networkManager = this;
        // Sets PhotonNetwork.BackgroundTimeout to 3 seconds, which bounds how long PUN keeps the
        // connection alive while the app is in the background.
        PhotonNetwork.BackgroundTimeout = 3f;

        // Restores the saved id lists; when that yields null, an empty FriendsList with
        // zero-length arrays is used so the loops below and later Contains calls have arrays to
        // work on.
        friendsList = JsonUtility.FromJson<FriendsList>(PlayerPrefs.GetString("friendsList"));
        if (friendsList == null)
            friendsList = new FriendsList();

        // Queues each saved friend for chat registration and gives it a status entry, so UI
        // listeners see every friend even before chat reports presence.
        foreach (string friendId in friendsList.friendIds)
        {
            friendsToAdd.Add(friendId);
            string key = string.Format("friendStatus:{0}", friendId);
            if (PlayerPrefs.HasKey(key))
            {
                FriendStatus friend = JsonUtility.FromJson<FriendStatus>(PlayerPrefs.GetString(key));
                if (friend != null)
                {
                    // A cached status is loaded as offline and not joinable, because presence is
                    // unknown until the chat server sends a status update for this friend.
                    friend.isOnline = false;
                    friend.joinable = false;
                    friendStatuses[friendId] = friend;
                    continue;
                }
            }

            // Fallback when no cached status exists or it failed to parse: an offline entry with
            // display name "unknown".
            friendStatuses[friendId] = new FriendStatus(false, friendId, "unknown", string.Empty, null, false, string.Empty);
        }
    }

    private bool wasOnlinePriorToTutorial;

    // Start is called just before any of the Update methods is called the first time.
    void Start()
    {
        // Keeping the object across scene loads matters because the chat client, the
        // LoadLevelAsync coroutine and the deferred-connect job all live on it.
        GameObject.DontDestroyOnLoad(this.gameObject);
        Connect();
    }

    /// <summary>
    /// Incremented by every Connect call for logging. It is reset to zero on a successful Photon
    /// connection and at the start of each matchmaking attempt.
    /// </summary>
    private int connectionAttempts;
    private const int maxConnectionAttempts = 3;

    /// <summary>
    /// A one-shot continuation that OnJoinedLobby runs and then clears. Matchmaking methods set it
    /// when Photon is not ready, so the request resumes once the lobby is joined.
    /// </summary>
    System.Action onConnect = null;

    // Update is called once per frame
    float nextPhotonKeepAlive = 10;
    float nextChatKeepAlive = 15;
    void Update()
    {
        // Service must run every frame; it pumps the chat connection and is what invokes the
        // IChatClientListener callbacks below.
        if (chatClient != null)
            chatClient.Service();


        if (Time.time > nextChatUpdate)
        {
            //Chat Stuff
            if (chatClient != null && chatClient.CanChat)
            {
                // The queue is cleared only when AddFriends reports success, so a rejected batch
                // is retried on the next 5-second pass.
                if (friendsToAdd.Count > 0)
                {
                    if (chatClient.AddFriends(friendsToAdd.ToArray()))
                    {
                        friendsToAdd.Clear();
                    }
                }

                // Friends in friendIdsToNotify are sent our status as a private message, which
                // lets the other side add us back (see OnPrivateMessage). A message is sent only
                // to a friend whose last known status is online. Example: with notify list [a, b],
                // a online and b offline, only a is messaged and the saved list becomes [b].
                if (friendsList.HaveFriendsToNotify())
                {
                    FriendStatus status = new FriendStatus(true, PlayerPrefs.GetString("friendId"), PlayerPrefs.GetString("playerName"), Instance().GameVersion());
                    FriendStatus testStatus;
                    List<string> notified = null;

                    foreach (string friendId in friendsList.friendIdsToNotify)
                    {
                        testStatus = null;
                        if (friendStatuses.TryGetValue(friendId, out testStatus) && testStatus.isOnline)
                        {
                            if (chatClient.SendPrivateMessage(friendId, JsonUtility.ToJson(status)))
                            {
                                if (notified == null)
                                    notified = new List<string>();
                                notified.Add(friendId);
                            }
                        }
                    }

                    // The friends list is persisted only when at least one send succeeded, so it
                    // is not rewritten every pass while nobody is online.
                    if (notified != null && notified.Count > 0)
                    {
                        friendsList.RemoveNotifies(notified);
                        PlayerPrefs.SetString("friendsList", JsonUtility.ToJson(friendsList));
                    }
                }

                nextChatUpdate = Time.time + chatUpdatePeriod;
            }
            else
                nextChatUpdate = Time.time + 0.5f;
        }

        // Because of the else-if, the chat check only runs on a frame where the Photon check is
        // not due. Example: the Photon check fires at 10 s and is next due at 17 s; the chat check
        // first runs on the frame after 15 s and is next due at 20 s.
        if (Time.time > nextPhotonKeepAlive)
        {
            // With networkKeepAlive enabled, a dropped Photon connection is re-established here at
            // most once every 7 seconds.
            if (ServerSideSettings.CurrentSettings().networkKeepAlive && !PhotonNetwork.connected)
                Connect();
            nextPhotonKeepAlive = Time.time + 7;
        }
        else if (Time.time > nextChatKeepAlive)
        {
            // Chat is reconnected only while Photon itself is connected, so a chat login is not
            // attempted while Photon is down.
            if (ServerSideSettings.CurrentSettings().chatKeepAlive && PhotonNetwork.connected)
            {
                if (chatClient == null || !chatClient.CanChat)
                {
                    Connect_Chat();
                }
            }
            nextChatKeepAlive = Time.time + 5;
        }
    }

    /// <summary>
    /// Every three seconds, posts the current master client's nickname to the debug window in an
    /// orange tone, and only when a master client exists.
    /// </summary>
    IEnumerator MasterPrint()
    {
        while (true)
        {
            yield return Util.WaitForSeconds(3f, 0.1f);

            if(PhotonNetwork.masterClient != null)
                DebugWindow.PrintMessage(string.Format("MASTER {0}", PhotonNetwork.masterClient.NickName), Color.Lerp(Color.yellow, Color.red, 0.5f));
        }
    }

    /// <summary>
    /// When true, PhotonNetwork.offlineMode is on but IsInOfflineMode() still reports false. The
    /// matchmaking methods then build a local room through OnPhotonRandomJoinFailed instead of
    /// going online.
    /// </summary>
    private static bool stealthMode = false;

    /// <summary>
    /// Receives every chat callback this class gets, after this class has done its own friend
    /// handling; when null, the callbacks stop here.
    /// </summary>
    public IChatClientListener lobbyManager;

    /// <summary>
    /// Photon's user id is set to the stored friendId, the same id used for chat login and friend
    /// lists, so one id names a player everywhere.
    /// </summary>
    public void Connect()
    {
        connectionAttempts++;
        Util.LogFormat("Connection attempt {0}", connectionAttempts);
        DebugWindow.PrintMessage(string.Format("PHOTON Connection attempt {0}", connectionAttempts), Color.cyan);

        PhotonNetwork.AuthValues = new AuthenticationValues();
        PhotonNetwork.AuthValues.UserId = PlayerPrefs.GetString("friendId");
        PhotonNetwork.playerName = PlayerPrefs.GetString("playerName");

        // Removes the stored best-region entry before connecting so that the region is not taken
        // from an earlier session.
        PlayerPrefs.DeleteKey("PUNCloudBestRegion");

        // Connects with splitPlayGameVersion rather than GameVersion(); OnConnectedToPhoton
        // reconnects if the version in use no longer matches this field.
        PhotonNetwork.ConnectUsingSettings(splitPlayGameVersion);
    }

    /// <summary>
    /// The chat client is created once and reused. Every reconnect goes through Disconnect and then
    /// Connect, with the stored friendId as chat user id, which is the id private messages and
    /// AddFriends refer to.
    /// </summary>
    public void Connect_Chat()
    {
        if (chatClient == null)
        {
            chatClient = new ChatClient(this, ExitGames.Client.Photon.ConnectionProtocol.Udp);
            chatClient.UseBackgroundWorkerForSending = true;
        }

        if (!chatClient.CanChat)
        {
            chatClient.Disconnect();

            chatClient.ChatRegion = "US";
            chatClient.Connect("YOUR_PHOTON_CHAT_APP_ID", "dinosRoyale", new ExitGames.Client.Photon.Chat.AuthenticationValues(PlayerPrefs.GetString("friendId")));
        }
    }

    public bool CanChat()
    {
        if (chatClient != null && chatClient.CanChat)
            return true;
        return false;
    }

    /// <summary>
    /// Unsubscribes from every public channel currently in the client's PublicChannels map. The
    /// keys are copied into an array first, so the map is not read while the unsubscribe request is
    /// built.
    /// </summary>
    public void LeaveAllGameLobbies()
    {
        if (chatClient != null)
        {
            chatClient.Unsubscribe(new List<string>(chatClient.PublicChannels.Keys).ToArray());
        }
    }

    public void JoinGameLobby(string id)
    {
        if (chatClient != null)
        {
            chatClient.Subscribe(new string[] { id });
        }
    }

    /// <summary>
    /// A lobby counts as joined only once its channel appears in the client's PublicChannels map,
    /// not as soon as Subscribe has been called.
    /// </summary>
    public bool IsInGameLobby(string id)
    {
        if (chatClient != null && chatClient.PublicChannels.ContainsKey(id))
            return true;
        return false;
    }

    public void JoinArChat(string addr)
    {
        if (chatClient != null)
        {
            chatClient.Subscribe(new string[] { addr });
        }
    }

    public void LeaveArChat(string addr)
    {
        if (chatClient != null)
        {
            chatClient.Unsubscribe(new string[] { addr });
        }
    }

    /// <summary>
    /// Returns false without sending when chat is not ready; otherwise it returns the chat client's
    /// own result for the publish.
    /// </summary>
    public bool PublishMessage(string chan, string msg)
    {
        if (chatClient != null && chatClient.CanChat)
        {
            return chatClient.PublishMessage(chan, msg, false);
        }
        return false;
    }

    /// <summary>
    /// Publishes our FriendStatus as the chat online-status message; friends receive it in their
    /// OnStatusUpdate. It does nothing until chat can send. Stealth mode counts as online here,
    /// because IsInOfflineMode() returns false while stealthMode is set.
    /// </summary>
    public void UpdateStatus(LobbyManager.GameLobbyInfo currentGameLobbyInfo = null)
    {
        if (chatClient == null || !chatClient.CanChat)
        {
            return;
        }

        // Always null, so lobby information in the status comes only from the caller's argument.
        LobbyManager.GameLobbyInfo gameLobbyInfo = null;

        // A player is joinable only when inside a room that is open, visible and not invite-only.
        // Example: in an open, visible room with InviteOnly() false, joinable is true and roomName
        // carries the room name; outside any room it is false with an empty roomName.
        FriendStatus status = new FriendStatus(!IsInOfflineMode(),
           PlayerPrefs.GetString("friendId"),
           PlayerPrefs.GetString("playerName"),
           GameVersion(),
           currentGameLobbyInfo != null ? currentGameLobbyInfo : gameLobbyInfo,
           PhotonNetwork.room != null ? PhotonNetwork.room.IsOpen && PhotonNetwork.room.IsVisible && !LobbyManager.Instance().InviteOnly() : false,
           PhotonNetwork.room == null ? string.Empty : PhotonNetwork.room.Name);

        // AR sessions are never advertised as joinable, whatever the room flags are.
        if (ArMatchManager.inArMode)
            status.joinable = false;

        string message = JsonUtility.ToJson(status);

        if (!string.IsNullOrEmpty(message))
            chatClient.SetOnlineStatus(ChatUserStatus.Online, message);
    }

    public bool IsFriend(string friendId)
    {
        return friendsList.Contains(friendId);
    }

    /// <summary>
    /// Collects lobby entries from friends who are online and whose lobby has a non-empty id and
    /// capacity above zero. Each entry's playerName is overwritten with the friend's display name,
    /// which changes the cached status object itself.
    /// </summary>
    public List<LobbyManager.GameLobbyInfo> FriendLobbyInfos()
    {
        List<LobbyManager.GameLobbyInfo> friendLobbyInfos = new List<LobbyManager.GameLobbyInfo>();
        foreach (KeyValuePair<string, FriendStatus> pair in friendStatuses)
        {
            if (pair.Value.isOnline && pair.Value.gameLobbyInfo != null && !string.IsNullOrEmpty(pair.Value.gameLobbyInfo.id) && pair.Value.gameLobbyInfo.capacity > 0)
            {
                pair.Value.gameLobbyInfo.playerName = pair.Value.displayName;
                friendLobbyInfos.Add(pair.Value.gameLobbyInfo);
            }
        }
        return friendLobbyInfos;
    }

    public void SendPrivateMessage(string userId, string msg)
    {
        if (chatClient != null && chatClient.CanChat)
            chatClient.SendPrivateMessage(userId, msg);
    }

    /// <summary>
    /// Returns at once for a known id. For a new friend it sends our status as a private message
    /// and adds the friend to the notify list, so Update keeps resending it until a send succeeds
    /// while the friend shows online.
    /// </summary>
    public void AddFriend(string friendId, string displayName = null)
    {
        if (friendsList.Contains(friendId))
            return;

        if (friendsList.Add(friendId))
        {
            FriendStatus status = new FriendStatus(true, PlayerPrefs.GetString("friendId"), PlayerPrefs.GetString("playerName"), Instance().GameVersion());
            chatClient.SendPrivateMessage(friendId, JsonUtility.ToJson(status));
            friendsList.AddNotify(friendId);
        }

        PlayerPrefs.SetString("friendsList", JsonUtility.ToJson(friendsList));

        // The stored status starts as an offline placeholder named "unknown" or the given display
        // name, but a valid cached status under the friend's key replaces it. Example:
        // AddFriend("x", "Ann") with nothing cached stores an offline status named Ann.
        string key = string.Format("friendStatus:{0}", friendId);

        FriendStatus friend = new FriendStatus(false, friendId, "unknown", string.Empty);
        if (!string.IsNullOrEmpty(displayName))
        {
            friend.displayName = displayName;
        }
        if (PlayerPrefs.HasKey(key))
        {
            FriendStatus test = JsonUtility.FromJson<FriendStatus>(PlayerPrefs.GetString(key));
            if (test != null)
            {
                friend = test;
            }
        }
        friendStatuses[friendId] = friend;
        PlayerPrefs.SetString(key, JsonUtility.ToJson(friend));

        // Queues the id so Update registers it with the chat client for presence updates.
        friendsToAdd.Add(friendId);


        OnFriendStatusesChanged();

        // Forces the lobby manager to re-evaluate its state, since the friend set that lobby views
        // draw on has changed.
        LobbyManager.Instance().ForceLobbyStateChanged();
    }

    private void OnFriendStatusesChanged()
    {
        if (onFriendStatusesChanged != null)
            onFriendStatusesChanged(friendStatuses);
    }

    /// <summary>
    /// Removes the id from both the friend list and the notify list, persists the list, and deletes
    /// the cached status key and the in-memory entry before telling listeners.
    /// </summary>
    public void RemoveFriend(string friendId)
    {
        friendsList.Remove(friendId);
        friendsList.RemoveNotify(friendId);

        PlayerPrefs.SetString("friendsList", JsonUtility.ToJson(friendsList));

        string key = string.Format("friendStatus:{0}", friendId);

        PlayerPrefs.DeleteKey(key);
        friendStatuses.Remove(friendId);

        OnFriendStatusesChanged();
    }

    /// <summary>
    /// Re-broadcasts the current statuses to listeners without changing anything.
    /// </summary>
    public void ForceFriendStatusesUpdate()
    {
        OnFriendStatusesChanged();
    }

    #region Invite

    /// <summary>
    /// Opens the native share sheet with a link that carries our friendId and URL-escaped player
    /// name as query parameters, and points the popover at the last touch position.
    /// </summary>
    public void InviteFriend()
    {
        VoxelBusters.NativePlugins.ShareSheet sheet = new VoxelBusters.NativePlugins.ShareSheet();

        // Set share text and url
        sheet.Text = Localizer.String("gr_267", false);
        sheet.URL = String.Format("https://games.example/dinosroyale.html?friendId={0}&displayName={1}"
            , PlayerPrefs.GetString("friendId")
            , WWW.EscapeURL(PlayerPrefs.GetString("playerName")));

        NPBinding.UI.SetPopoverPointAtLastTouchPosition();

        // Call share
        NPBinding.Sharing.ShowView(sheet, FinishedInvite);
    }

    private void FinishedInvite(VoxelBusters.NativePlugins.eShareResult _result)
    {
    }
    #endregion

    #region ChatClient Stuff

    /// <summary>
    /// DebugReturn, OnDisconnected and OnChatStateChange only pass the event on to lobbyManager.
    /// </summary>
    public void DebugReturn(ExitGames.Client.Photon.DebugLevel debugLevel, string message)
    {
        if (lobbyManager != null)
        {
            lobbyManager.DebugReturn(debugLevel, message);
        }
    }

    public void OnDisconnected()
    {
        if (lobbyManager != null)
        {
            lobbyManager.OnDisconnected();
        }
    }

    /// <summary>
    /// On every chat connection it republishes our status and queues the full friend list again,
    /// because friend registration with the chat client is made again on each connection. It also
    /// sends an analytics event with the Photon cloud region and the system language.
    /// </summary>
    public void OnConnected()
    {
        if (lobbyManager != null)
        {
            lobbyManager.OnConnected();
        }

        UpdateStatus();
        friendsToAdd.AddRange(friendsList.friendIds);

        Util.LogFormat("********** CONNECTED TO {0}", PhotonNetwork.CloudRegion);
        var customEvent = new Dictionary<string, object>();
        customEvent.Add("Region", PhotonNetwork.CloudRegion.ToString());
        customEvent.Add("Language", Application.systemLanguage.ToString());
        AnalyticsManager.CustomEvent("ConnectedToPhoton", customEvent);
    }

    public void OnChatStateChange(ChatState state)
    {
        if (lobbyManager != null)
        {
            lobbyManager.OnChatStateChange(state);
        }
    }

    /// <summary>
    /// Channel messages go to lobbyManager and, while in AR mode, also to the ArModeController
    /// instance if one exists.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        Util.LogFormat("Get messages for channel {0}", channelName);
        if (lobbyManager != null)
        {
            lobbyManager.OnGetMessages(channelName, senders, messages);
        }

        //AR MESSAGES
        if (ArMatchManager.inArMode)
        {
            ArModeController arModeController = ArModeController.Instance;
            if (arModeController != null)
                arModeController.OnGetMessages(channelName, senders, messages);

        }
    }

    /// <summary>
    /// Messages whose sender equals our own friendId are ignored. A private message from an unknown
    /// sender that parses as a FriendStatus makes that sender a friend; this is how a player who
    /// added us through AddFriend appears on our side.
    /// </summary>
    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        if (string.Equals(sender, PlayerPrefs.GetString("friendId")))
            return;

        if (!friendsList.Contains(sender))
        {
            try
            {
                FriendStatus status = JsonUtility.FromJson<FriendStatus>((string)message);
                if (status != null)
                {
                    // AddFriend stores a placeholder or cached status, so the received status and
                    // the raw message are written over it right after.
                    AddFriend(sender, status.displayName);
                    friendStatuses[sender] = status;
                    string key = string.Format("friendStatus:{0}", sender);
                    PlayerPrefs.SetString(key, (string)message);
                    OnFriendStatusesChanged();
                }
            }
            catch
            {
            }
            // Runs for any unknown sender, whether or not the parse succeeded.
            UpdateStatus();
        }

        // Every private message that is not from ourselves reaches lobbyManager, whether or not it
        // added a friend.
        if (lobbyManager != null)
        {
            lobbyManager.OnPrivateMessage(sender, message, channelName);
        }
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
        if (lobbyManager != null)
        {
            lobbyManager.OnSubscribed(channels, results);
        }
    }

    public void OnUnsubscribed(string[] channels)
    {
        if (lobbyManager != null)
        {
            lobbyManager.OnUnsubscribed(channels);
        }
    }

    /// <summary>
    /// Status updates for users not in the friend list are dropped here and are not forwarded to
    /// lobbyManager either.
    /// </summary>
    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        if (!friendsList.Contains(user))
        {
            return;
        }

        if (gotMessage && message != null)
        {
            // The status message is treated as a FriendStatus JSON string. An Offline presence
            // code overrides the isOnline flag stored inside the message.
            FriendStatus friendStatus = JsonUtility.FromJson<FriendStatus>((string)message);
            if (friendStatus != null)
            {
                if (status == ChatUserStatus.Offline)
                    friendStatus.isOnline = false;
                friendStatuses[user] = friendStatus;
                string key = string.Format("friendStatus:{0}", user);
                PlayerPrefs.SetString(key, (string)message);

                // A friend prompt is shown or removed only when the friend is in a room and runs
                // the same game version. Example: roomName "AB12" with an equal version and
                // joinable true shows the prompt; the same with joinable false removes it.
                if (!string.IsNullOrEmpty(friendStatus.roomName) && string.Equals(Instance().GameVersion(), friendStatus.gameVersion))
                {
                    if (friendStatus.joinable)
                    {
                        JoinGamePromptController.Instance().DoFriendPrompt(friendStatus);
                    }
                    else
                    {
                        JoinGamePromptController.Instance().KillFriendPrompt(friendStatus);
                    }
                }

                OnFriendStatusesChanged();
            }
        }
        else if (status == ChatUserStatus.Offline && friendStatuses.ContainsKey(user))
        {
            FriendStatus friendStatus = friendStatuses[user];
            friendStatus.isOnline = false;
            friendStatuses[user] = friendStatus;
            OnFriendStatusesChanged();
        }

        if (lobbyManager != null)
        {
            lobbyManager.OnStatusUpdate(user, status, gotMessage, message);
        }
    }

    /// <summary>
    /// Disconnects the chat client on quit.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (chatClient != null)
        {
            chatClient.Disconnect();
        }
    }

    #endregion

    /// <summary>
    /// Disconnects only the Photon realtime connection; the chat client is left as it is.
    /// </summary>
    public void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    public void OnDisconnectedFromPhoton()
    {
        DebugWindow.PrintMessage("PHOTON OnDisconnectedFromPhoton", Color.cyan);
    }

    public void OnConnectionFail()
    {
    }

    public void OnFailedToConnectToPhoton()
    {
    }

    /// <summary>
    /// After a successful Photon connection the attempt counter resets and chat login starts.
    /// </summary>
    public void OnConnectedToPhoton()
    {
        DebugWindow.PrintMessage("PHOTON OnConnectedToPhoton", Color.cyan);

        connectionAttempts = 0;

        Util.LogFormat("GameVersion {0}", PhotonNetwork.gameVersion);

        //Finish login
        Connect_Chat();

        // If the version in use differs from splitPlayGameVersion while no room is joined, it
        // disconnects and reconnects with the desired version. This catches a SplitPlay change
        // made during an earlier connection.
        if (PhotonNetwork.connected && !PhotonNetwork.inRoom && !string.Equals(PhotonNetwork.gameVersion, splitPlayGameVersion))
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.gameVersion = splitPlayGameVersion;
            Connect();
        }
    }

    /// <summary>
    /// In AR mode this does nothing. A failed friend join leaves the room, returns to the start
    /// menu and shows the friend-specific prompt.
    /// </summary>
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg) //Called when we fail to join a game for any reason
    {
        if (ArMatchManager.inArMode)
            return;

        DebugWindow.PrintMessage("PHOTON OnPhotonJoinRoomFailed", Color.cyan);

        if (joiningFriendGame)
        {
            PhotonNetwork.LeaveRoom();
            MenusManager.Instance().OpenMenu(MenuType.START);
            ConnectionOverlay.Instance().ShowJoinFriendFailPrompt();
        }
        else
        {
            if (codeAndMsg.Length > 0)
            {
                // When the room is closed, missing, full or its id is already taken, it logs an
                // analytics event and falls back to random matchmaking; other codes show a prompt
                // with the code, and a missing code shows -1.
                if ((short)codeAndMsg[0] == ErrorCode.GameClosed || (short)codeAndMsg[0] == ErrorCode.GameDoesNotExist || (short)codeAndMsg[0] == ErrorCode.GameFull || (short)codeAndMsg[0] == ErrorCode.GameIdAlreadyExists)
                {
                    Dictionary<string, object> customEvent = new Dictionary<string, object>(){
            { "matchNum", GameController.matchesRun}
        };
                    AnalyticsManager.CustomEvent("InitiatedJoinMatch", customEvent);
                    JoinRandomGame();
                }
                else
                {
                    ConnectionOverlay.Instance().ShowJoinFailPrompt((short)codeAndMsg[0]);
                }
            }
            else
            {
                ConnectionOverlay.Instance().ShowJoinFailPrompt(-1);
            }
        }
    }

    /// <summary>
    /// Holds the single pending delayed connect; scheduling a new one kills the previous one, so
    /// repeated requests within the delay produce one Connect call.
    /// </summary>
    private Job waitConnectJob = null;
    private void WaitForSecondsThenConnect(float waitTime)
    {
        if (waitConnectJob != null)
        {
            waitConnectJob.Kill();
        }
        waitConnectJob = new Job(_waitForSecondsThenConnect(waitTime), true);
    }

    private IEnumerator _waitForSecondsThenConnect(float waitTime)
    {
        yield return Util.WaitForSeconds(waitTime, 0.1f);
        Connect();
    }


    /// <summary>
    /// Entering the lobby is the point where a deferred matchmaking request (onConnect) resumes.
    /// The field is cleared after the call, so each continuation runs once.
    /// </summary>
    public void OnJoinedLobby()
    {
        DebugWindow.PrintMessage("PHOTON OnJoinedLobby", Color.cyan);

        if (onConnect != null)
        {
            onConnect();
        }
        onConnect = null;

        UpdateStatus();
    }

    /// <summary>
    /// Joining the lobby right after reaching the master server is what triggers OnJoinedLobby and
    /// any deferred onConnect action.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        DebugWindow.PrintMessage("PHOTON OnConnectedToMaster", Color.cyan);

        PhotonNetwork.JoinLobby();
    }

    /// <summary>
    /// Runs in two phases. The first call (ignoreStealthMode false, not offline) waits one frame in
    /// CheckVersionThen, which runs the second callback. That callback leaves stealth and retries
    /// after 0.1 s, or retries at once with ignoreStealthMode true.
    /// </summary>
    public void DoTutorial(bool ignoreStealthMode = false)
    {
        if (!ignoreStealthMode && !PhotonNetwork.offlineMode)
        {
            StartCoroutine(CheckVersionThen(
                delegate
                {
                    EnterOfflineMode(true);
                    StartCoroutine(WaitThenDo(0.1f, () => {
                        DoTutorial(true);
                    }));
                }
                , delegate
                {
                    if (stealthMode)
                    {
                        ExitOfflineMode();
                        StartCoroutine(WaitThenDo(0.1f, () => {
                            DoTutorial(true);
                        }));
                    }
                    else
                    {
                        DoTutorial(true);
                    }
                }
                ));
            return;
        }

        // Second phase: the attempt counter is reset because this is a fresh matchmaking attempt.
        connectionAttempts = 0;

        if (!PhotonNetwork.insideLobby)
            PhotonNetwork.JoinLobby();

        if (IsInOfflineMode())
            ConnectionOverlay.Instance().ShowLoadingPrompt();
        else
            ConnectionOverlay.Instance().ShowConnectingPrompt();

        // When online but not ready, the request is stored in onConnect and a connect is scheduled
        // 0.5 s later. The stored call passes false, so it goes through the version-check phase
        // again.
        if (!stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady)
        {
            this.onConnect = delegate ()
            {
                DoTutorial(false);
            };
            WaitForSecondsThenConnect(0.5f);
            return;
        }

        // The tutorial room is closed, hidden and limited to one player, and it uses the INTRO
        // map. A null name lets Photon assign one.
        RoomOptions roomOptions = new RoomOptions() { isOpen = false, isVisible = false, maxPlayers = 1 };
        Hashtable customRoomProperties = new Hashtable() { { "map", (int)Level.INTRO } };

        // The current server settings travel inside the room as JSON; OnJoinedRoom applies them
        // through ParseRoomSettings.
        string serverSideSettingsMarshalled = JsonUtility.ToJson(ServerSideSettings.settings);
        customRoomProperties.Add("settings", serverSideSettingsMarshalled);

        customRoomProperties.Add("creator", PhotonNetwork.playerName);
        customRoomProperties.Add("creatorFriendId", PlayerPrefs.GetString("friendId"));
        customRoomProperties.Add("gameType", GameType.SOLO);
        roomOptions.customRoomProperties = customRoomProperties;
        roomOptions.CustomRoomPropertiesForLobby = new string[] { "creator", "creatorFriendId", "gameType" };
        // Kept because OnJoinedRoom reads properties from this field instead of the room when in
        // offline mode.
        offlineCustomProperties = customRoomProperties;
        PhotonNetwork.CreateRoom(null, roomOptions, null);
    }

    /// <summary>
    /// Sets or clears the party properties, then creates an open room named with a short id that is
    /// hidden when isPrivate is true. Capacity comes from the server settings for the chosen map
    /// and game type, and LobbyManager.expectedUsers is passed to CreateRoom.
    /// </summary>
    public void CreateGame(bool isPrivate, LobbyManager.GameLobby fromGameLobby = null)
    {
        if (fromGameLobby == null)
            ClearLobbyCustomPlayerProperties();
        else
            SetLobbyCustomPlayerProperties(fromGameLobby);

        RoomOptions roomOptions = new RoomOptions() { isOpen = true, isVisible = !isPrivate };
        roomOptions.PublishUserId = true; // Required for friends

        Hashtable customRoomProperties = new Hashtable();
        var map = LevelManager.HostLevel();
        customRoomProperties.Add("map", map);
        // The capacity is cast to byte, so a settings value above 255 would wrap.
        roomOptions.maxPlayers = (byte)ServerSideSettings.settings.MaxPlayers(map, GameController.SelectedGameType);

        customRoomProperties.Add("gameType", GameController.SelectedGameType);

        string serverSideSettingsMarshalled = JsonUtility.ToJson(ServerSideSettings.settings);
        customRoomProperties.Add("settings", serverSideSettingsMarshalled);

        customRoomProperties.Add("creator", PhotonNetwork.playerName);
        customRoomProperties.Add("creatorFriendId", PlayerPrefs.GetString("friendId"));

        roomOptions.customRoomProperties = customRoomProperties;
        roomOptions.CustomRoomPropertiesForLobby = new string[] { "creator", "creatorFriendId", "gameType" };
        offlineCustomProperties = customRoomProperties;
        PhotonNetwork.CreateRoom(Util.CreateShortId(), roomOptions, null, LobbyManager.expectedUsers);
    }

    private bool joiningFriendGame = false;
    /// <summary>
    /// Tracks whether the current join targets a friend's room; OnPhotonJoinRoomFailed reads it to
    /// pick the failure path.
    /// </summary>
    public void JoinRandomGame(bool ignoreStealthMode = false, MatchmakingMode matchmakingMode = MatchmakingMode.FillRoom, LobbyManager.GameLobby fromGameLobby = null)
    {
        Util.LogFormat("JoinRandomGame ignoreStealthMode={0}", ignoreStealthMode);

        if (fromGameLobby == null)
            ClearLobbyCustomPlayerProperties();
        else
            SetLobbyCustomPlayerProperties(fromGameLobby);

        if (IsInOfflineMode())
            ConnectionOverlay.Instance().ShowLoadingPrompt();
        else
            ConnectionOverlay.Instance().ShowConnectingPrompt();

        //Overriding game type
        if (!PlayerPrefs.HasKey("hasPlayedFirstGame"))
        {
            GameController.difficulty = Difficulty.EASY;
            CreateGame(false);
            return;
        }

        joiningFriendGame = false;
        DebugWindow.PrintMessage(string.Format("PHOTON JoinRandomGame ignoreStealthMode={0}", ignoreStealthMode), Color.cyan);

        // Same two-phase stealth and version check as DoTutorial; the retries carry the
        // matchmaking mode and party lobby along.
        if (!ignoreStealthMode && !PhotonNetwork.offlineMode)
        {
            StartCoroutine(CheckVersionThen(
                delegate
                {
                    EnterOfflineMode(true);
                    StartCoroutine(WaitThenDo(0.1f, () => {
                        JoinRandomGame(true, matchmakingMode, fromGameLobby);
                    }));
                }
                , delegate
                {
                    if (stealthMode)
                    {
                        ExitOfflineMode();
                        StartCoroutine(WaitThenDo(0.1f, () => {
                            JoinRandomGame(true, matchmakingMode, fromGameLobby);
                        }));
                    }
                    else
                    {
                        JoinRandomGame(true, matchmakingMode, fromGameLobby);
                    }
                }
                ));
            return;
        }

        connectionAttempts = 0;

        if (!stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady)
        {
            this.onConnect = delegate ()
            {
                JoinRandomGame(false, matchmakingMode, fromGameLobby);
            };
            WaitForSecondsThenConnect(0.5f);
            return;
        }

        if (!PhotonNetwork.insideLobby)
            PhotonNetwork.JoinLobby();

        // In offline or stealth mode no search is made; a local room is created through
        // OnPhotonRandomJoinFailed.
        if (IsInOfflineMode() || stealthMode)
        {
            OnPhotonRandomJoinFailed();
        }
        else
        {
            // Random matching filters on gameType, taken from the current event when one is active
            // and from the selected game type otherwise.
            Hashtable expectedProps = new Hashtable();
            var eventInfo = EventManager.Instance.currentEventInfo;
            if (eventInfo == null)
            {
                expectedProps.Add("gameType", GameController.SelectedGameType);
            }
            else
            {
                expectedProps.Add("gameType", eventInfo.gameType);
            }

            PhotonNetwork.JoinRandomRoom(expectedProps, 0, matchmakingMode, null, null, LobbyManager.expectedUsers);
        }
    }

    /// <summary>
    /// Joins a named room. friendGame decides which failure prompt OnPhotonJoinRoomFailed shows,
    /// and the flow mirrors JoinRandomGame, including creating our own room in offline or stealth
    /// mode.
    /// </summary>
    public void JoinGame(string name, bool ignoreStealthMode, bool friendGame, LobbyManager.GameLobby fromGameLobby)
    {
        Util.LogFormat("******* JOINING GAME {0}", name != null ? name : "NULL");

        if (fromGameLobby == null)
            ClearLobbyCustomPlayerProperties();
        else
            SetLobbyCustomPlayerProperties(fromGameLobby);

        joiningFriendGame = friendGame;

        DebugWindow.PrintMessage(string.Format("PHOTON JoinGame {0} ignoreStealthMode={1}", name, ignoreStealthMode), Color.cyan);

        if (!ignoreStealthMode && !PhotonNetwork.offlineMode)
        {
            StartCoroutine(CheckVersionThen(
                delegate
                {
                    EnterOfflineMode(true);
                    StartCoroutine(WaitThenDo(0.1f, () => {
                        JoinGame(name, true, friendGame, fromGameLobby);
                    }));
                }
                , delegate
                {
                    if (stealthMode)
                    {
                        ExitOfflineMode();
                        StartCoroutine(WaitThenDo(0.1f, () => {
                            JoinGame(name, true, friendGame, fromGameLobby);
                        }));
                    }
                    else
                    {
                        JoinGame(name, true, friendGame, fromGameLobby);
                    }
                }
                ));
            return;
        }

        connectionAttempts = 0;

        if (IsInOfflineMode())
            ConnectionOverlay.Instance().ShowLoadingPrompt();
        else
            ConnectionOverlay.Instance().ShowConnectingPrompt();

        if (!stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady)
        {
            this.onConnect = delegate ()
            {
                JoinGame(name, false, friendGame, fromGameLobby);
            };
            WaitForSecondsThenConnect(0.5f);
            return;
        }

        if (!PhotonNetwork.insideLobby)
            PhotonNetwork.JoinLobby();
        if (IsInOfflineMode() || stealthMode)
        {
            OnPhotonRandomJoinFailed();
        }
        else
        {
            PhotonNetwork.JoinRoom(name, LobbyManager.expectedUsers);
        }
    }

    /// <summary>
    /// Creates an open, visible room with a Photon-assigned name. Map, capacity and game type come
    /// from the active event if there is one, otherwise from the host level and the selected game
    /// type. In AR mode it does nothing.
    /// </summary>
    private void OnPhotonRandomJoinFailed()
    {
        if (ArMatchManager.inArMode)
            return;

        DebugWindow.PrintMessage("PHOTON OnPhotonRandomJoinFailed", Color.cyan);
        RoomOptions roomOptions = new RoomOptions() { isOpen = true, isVisible = true };
        roomOptions.PublishUserId = true; // Required for friends

        Hashtable customRoomProperties = new Hashtable();
        var eventInfo = EventManager.Instance.currentEventInfo;
        if (eventInfo != null)
        {
            Util.LogFormat("currentEventInfo != null");
            customRoomProperties.Add("map", (int)eventInfo.map);
            roomOptions.maxPlayers = (byte)ServerSideSettings.settings.MaxPlayers((int)eventInfo.map, eventInfo.gameType);
            customRoomProperties.Add("gameType", eventInfo.gameType);
        }
        else
        {
            Util.LogFormat("currentEventInfo == null");
            var map = LevelManager.HostLevel();
            customRoomProperties.Add("map", map);
            roomOptions.maxPlayers = (byte)ServerSideSettings.settings.MaxPlayers(map, GameController.SelectedGameType);
            customRoomProperties.Add("gameType", GameController.SelectedGameType);
        }

        string serverSideSettingsMarshalled = JsonUtility.ToJson(ServerSideSettings.settings);
        customRoomProperties.Add("settings", serverSideSettingsMarshalled);

        customRoomProperties.Add("creator", PhotonNetwork.playerName);
        customRoomProperties.Add("creatorFriendId", PlayerPrefs.GetString("friendId"));

        roomOptions.customRoomProperties = customRoomProperties;
        roomOptions.CustomRoomPropertiesForLobby = new string[] { "creator", "creatorFriendId", "gameType" };
        offlineCustomProperties = customRoomProperties;
        PhotonNetwork.CreateRoom(null, roomOptions, null, LobbyManager.expectedUsers);
    }

    /// <summary>
    /// Leaves the room, opens the start menu and shows a prompt with the error code, or -1 when
    /// none was given. OnJoinedRoom also calls it when a room has no "map" property.
    /// </summary>
    private void OnPhotonCreateRoomFailed(object[] codeAndMsg = null) //Called when we fail to create a game for any reason
    {
        if (ArMatchManager.inArMode)
            return;

        DebugWindow.PrintMessage("PHOTON OnPhotonCreateRoomFailed", Color.cyan);
        PhotonNetwork.LeaveRoom();
        MenusManager.Instance().OpenMenu(MenuType.START);

        if (codeAndMsg != null && codeAndMsg.Length > 0)
        {
            ConnectionOverlay.Instance().ShowJoinFailPrompt((short)codeAndMsg[0]);
        }
        else
        {
            ConnectionOverlay.Instance().ShowJoinFailPrompt(-1);
        }
    }

    public override void OnJoinedRoom()
    {
        if (ArMatchManager.inArMode)
            return;

        DebugWindow.PrintMessage("PHOTON OnJoinedRoom", Color.cyan);

        Hashtable currentCustomRoomProperties;

        // Offline rooms take their properties from the table saved when the room was built.
        if (IsInOfflineMode())
            currentCustomRoomProperties = offlineCustomProperties;
        else
            currentCustomRoomProperties = PhotonNetwork.room.customProperties;

        if (currentCustomRoomProperties != null && currentCustomRoomProperties.ContainsKey("map"))
        {
            // Photon message handling is paused before the scene changes so incoming network
            // messages wait until the new level has loaded; LoadLevelAsync resumes it afterwards.
            PauseMessageQueue();

            if (currentCustomRoomProperties.ContainsKey("settings"))
                ServerSideSettings.ParseRoomSettings((string)currentCustomRoomProperties["settings"]);

            // The map property holds a Level value stored as int. An AR level is loaded as MAP1;
            // example: a room with map Level.AR loads MAP1.
            Level level = (Level)(int)currentCustomRoomProperties["map"];
            if (level == Level.AR)
                level = Level.MAP1;

            StartCoroutine(LoadLevelAsync(level));
        }
        else
        {
            OnPhotonCreateRoomFailed();
        }
    }

    /// <summary>
    /// Yields until the load completes and skips waiting when LoadLevel returns null. It then
    /// republishes our status (room name and joinable now reflect the room) and resumes messages
    /// two frames later.
    /// </summary>
    public IEnumerator LoadLevelAsync(Level level)
    {
        AsyncOperation loadLevelOperation = LevelManager.LoadLevel(level);

        while (loadLevelOperation != null && !loadLevelOperation.isDone)
            yield return null;

        UpdateStatus();
        StartCoroutine(WaitThenUnpauseMessageQueue());
    }

    public override void OnLeftRoom()
    {
        DebugWindow.PrintMessage("PHOTON OnLeftRoom", Color.cyan);
        UpdateStatus();
    }

    /// <summary>
    /// goStealth true gives stealth mode, where offline play still reports as online; false gives
    /// plain offline mode. The status is republished, but UpdateStatus sends it only while chat is
    /// ready.
    /// </summary>
    public void EnterOfflineMode(bool goStealth = false)
    {
        stealthMode = goStealth;
        Disconnect();
        PhotonNetwork.offlineMode = true;
        UpdateStatus();
    }

    public void ExitOfflineMode()
    {
        StartCoroutine(_exitOfflineMode());
    }

    /// <summary>
    /// Waits up to 5 seconds for the disconnect to finish, then turns stealth and offline mode off,
    /// waits one more frame and reconnects.
    /// </summary>
    private IEnumerator _exitOfflineMode()
    {
        PhotonNetwork.Disconnect();

        //Wait for the disconnect to finish
        float timeout = Time.time + 5;
        while (Time.time < timeout && PhotonNetwork.connectionState != ConnectionState.Disconnected)
        {
            yield return null;
        }

        stealthMode = false;
        PhotonNetwork.offlineMode = false;

        yield return null;

        Connect();
    }

    IEnumerator WaitThenConnect()
    {
        yield return Util.WaitForSeconds(0.5f, 0.1f);
        Connect();
    }

    /// <summary>
    /// Example: with stealthMode true and offlineMode true it returns false; with stealthMode false
    /// it returns PhotonNetwork.offlineMode.
    /// </summary>
    public static bool IsInOfflineMode()
    {
        if (stealthMode)
            return false;
        return PhotonNetwork.offlineMode;
    }

    public static bool IsInStealthMode()
    {
        return stealthMode;
    }

    /// <summary>
    /// Waits two frames after the level load before resuming the message queue.
    /// </summary>
    IEnumerator WaitThenUnpauseMessageQueue()
    {
        yield return null;
        yield return null;

        UnpauseMessageQueue();
    }

    /// <summary>
    /// Both toggles write the flag only when it differs from the requested state.
    /// </summary>
    private static void PauseMessageQueue()
    {
        if (PhotonNetwork.isMessageQueueRunning)
            PhotonNetwork.isMessageQueueRunning = false;
    }

    private static void UnpauseMessageQueue()
    {
        if (!PhotonNetwork.isMessageQueueRunning)
            PhotonNetwork.isMessageQueueRunning = true;
    }

    /// <summary>
    /// Waits one frame and then runs onNotFound if it is not null; onFound is not called in this
    /// body.
    /// </summary>
    IEnumerator CheckVersionThen(System.Action onFound, System.Action onNotFound)
    {
        yield return null;
        if (onNotFound != null)
            onNotFound();
    }

    /// <summary>
    /// Runs the action, if not null, after the given delay via Util.WaitForSeconds.
    /// </summary>
    IEnumerator WaitThenDo(float waitTime, System.Action action)
    {
        yield return Util.WaitForSeconds(waitTime, 0.1f);
        if (action != null)
            action();
    }

    /// <summary>
    /// Example: gameVersion "0.1" with split true gives "0.1_AND", with split false gives "0.1". If
    /// connected outside a room with a different version, it reconnects under the new one.
    /// </summary>
    public void SplitPlay(bool split)
    {
        if (split)
            splitPlayGameVersion = string.Format("{0}_AND", gameVersion);
        else
            splitPlayGameVersion = gameVersion;

        if (PhotonNetwork.connected && !PhotonNetwork.inRoom && !string.Equals(PhotonNetwork.gameVersion, splitPlayGameVersion))
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.gameVersion = splitPlayGameVersion;
            Connect();
        }
    }

    /// <summary>
    /// Builds a JSON array of quoted ids by hand, with a comma after every id but the last.
    /// Example: ids a and b give ["a","b"]; an empty list gives [].
    /// </summary>
    public string FriendsListMarshalled()
    {
        string friendsListStr = "[";
        for (int i = 0; i < friendsList.friendIds.Length; i++)
        {
            if (i < friendsList.friendIds.Length - 1)
            {
                friendsListStr = friendsListStr + string.Format("\"{0}\",", friendsList.friendIds[i]);
            }
            else
            {
                friendsListStr = friendsListStr + string.Format("\"{0}\"", friendsList.friendIds[i]);
            }
        }
        friendsListStr = friendsListStr + "]";
        return friendsListStr;
    }

    /// <summary>
    /// Stores the party id and member count on the local Photon player;
    /// ClearLobbyCustomPlayerProperties below writes an empty id and size 1 for a solo player.
    /// </summary>
    public void SetLobbyCustomPlayerProperties(LobbyManager.GameLobby gameLobby)
    {
        Hashtable customProperties = new Hashtable();
        customProperties.Add("partyId", gameLobby.id);
        customProperties.Add("partySize", gameLobby.players.Count);
        PhotonNetwork.SetPlayerCustomProperties(customProperties);
    }

    public void ClearLobbyCustomPlayerProperties()
    {
        Hashtable customProperties = new Hashtable();
        customProperties.Add("partyId", string.Empty);
        customProperties.Add("partySize", 1);
        PhotonNetwork.SetPlayerCustomProperties(customProperties);
    }

    /// <summary>
    /// The presence record sent as JSON through chat status and private messages and cached in
    /// PlayerPrefs, so its public fields define the wire format.
    /// </summary>
    [System.Serializable]
    public class FriendStatus
    {
        public bool isOnline;
        public string friendId;
        public string displayName;
        public string gameVersion;
        public bool joinable;
        public string roomName;

        public int playersLeft;
        public LobbyManager.GameLobbyInfo gameLobbyInfo;
        public FriendStatus(bool isOnline, string friendId, string displayName, string gameVersion, LobbyManager.GameLobbyInfo gameLobbyInfo = null, bool joinable = false, string roomName = "")
        {
            this.isOnline = isOnline;
            this.friendId = friendId;
            this.displayName = displayName;
            this.gameVersion = gameVersion;
            this.joinable = joinable;
            this.roomName = roomName;
            this.gameLobbyInfo = gameLobbyInfo;
            // playersLeft is taken from MatchManager when the status is constructed, so a status
            // built locally carries this client's current match count.
            this.playersLeft = MatchManager.PlayersLeft();
        }

        /// <summary>
        /// Invitable only when online and neither in a party lobby (lobby id set) nor in a room
        /// (room name set).
        /// </summary>
        public bool CanBeInvited()
        {
            if (!isOnline || InGameLobby() || Ingame())
                return false;
            return true;
        }

        public bool InGameLobby()
        {
            if (!isOnline || gameLobbyInfo == null || string.IsNullOrEmpty(gameLobbyInfo.id))
                return false;
            return true;
        }

        public bool Ingame()
        {
            if (isOnline && !string.IsNullOrEmpty(roomName))
                return true;

            return false;
        }

        /// <summary>
        /// A status with no version counts as a match; otherwise it must equal this client's
        /// GameVersion() exactly.
        /// </summary>
        public bool VersionMatch()
        {
            if (string.IsNullOrEmpty(gameVersion))
                return true;
            return string.Equals(gameVersion, NetworkManagerWiz.Instance().GameVersion());
        }
    }

    /// <summary>
    /// Arrays are used so JsonUtility can serialize the lists. Each mutation copies an array into a
    /// List and back again, which replaces the array object.
    /// </summary>
    [System.Serializable]
    public class FriendsList
    {
        public string[] friendIds;
        public string[] friendIdsToNotify;

        public FriendsList()
        {
            friendIds = new string[0];
            friendIdsToNotify = new string[0];
        }

        public bool Contains(string id)
        {
            for (int i = 0; i < friendIds.Length; i++)
            {
                if (string.Equals(friendIds[i], id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false and leaves the array unchanged for an id already present; AddNotify
        /// follows the same rule for the notify list.
        /// </summary>
        public bool Add(string id)
        {
            for (int i = 0; i < friendIds.Length; i++)
            {
                if (string.Equals(friendIds[i], id))
                {
                    return false;
                }
            }

            List<string> list = new List<string>(friendIds);
            list.Add(id);
            friendIds = list.ToArray();
            return true;
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing when the id is absent.
        /// </summary>
        public void Remove(string id)
        {
            List<string> list = new List<string>(friendIds);
            list.Remove(id);
            friendIds = list.ToArray();
        }

        public bool ContainsNotify(string id)
        {
            for (int i = 0; i < friendIdsToNotify.Length; i++)
            {
                if (string.Equals(friendIdsToNotify[i], id))
                {
                    return true;
                }
            }
            return false;
        }

        public bool AddNotify(string id)
        {
            for (int i = 0; i < friendIdsToNotify.Length; i++)
            {
                if (string.Equals(friendIdsToNotify[i], id))
                {
                    return false;
                }
            }

            List<string> list = new List<string>(friendIdsToNotify);
            list.Add(id);
            friendIdsToNotify = list.ToArray();
            return true;
        }

        public void RemoveNotify(string id)
        {
            List<string> list = new List<string>(friendIdsToNotify);
            list.Remove(id);
            friendIdsToNotify = list.ToArray();
        }

        /// <summary>
        /// Removes every notify entry contained in the given list, in one rebuild of the array.
        /// </summary>
        public void RemoveNotifies(List<string> notifies)
        {
            List<string> list = new List<string>(friendIdsToNotify);
            list.RemoveAll(s => notifies.Contains(s));
            friendIdsToNotify = list.ToArray();
        }

        public bool HaveFriendsToNotify()
        {
            return friendIdsToNotify.Length > 0;
        }
    }
}
