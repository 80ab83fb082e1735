// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): the chat server runs in this process and
// routes between the ChatClients connected to it, each a user. What the server sends a client
// (its connection, subscriptions, channel and private messages, friends' statuses) waits in that
// client's inbox until its Service() hands it to the listener. A friend's status is reported only
// when that user connects, sets a status or leaves.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace ExitGames.Client.Photon.Chat
{
    /// <summary>
    /// Only four states here, unlike Photon Chat, whose client also passes through name-server,
    /// authentication and disconnecting states; in this stub Connect goes straight to
    /// ConnectingToFrontEnd and Disconnect straight to Disconnected.
    /// </summary>
    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnected }

    /// <summary>
    /// Only Offline and Online are defined in this stub, while Photon Chat also defines Invisible,
    /// Away, DND, LFG and Playing.
    /// </summary>
    public static class ChatUserStatus
    {
        public const int Offline = 0;
        public const int Online = 2;
    }

    public class AuthenticationValues
    {
        public AuthenticationValues(string userId) { UserId = userId; }

        public string UserId { get; set; }
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public class ChatChannel { }

    public class ChatClient
    {
        static readonly List<ChatClient> server = new List<ChatClient>();

        readonly IChatClientListener listener;
        readonly List<Action> inbox = new List<Action>();
        readonly HashSet<string> channels = new HashSet<string>();
        readonly HashSet<string> friends = new HashSet<string>();
        string userId;
        int status;
        object statusMessage;
        bool hasStatusMessage;

        static ChatClient() { Engine.Hook(Engine.Phase.Reset, server.Clear); }

        /// <summary>
        /// The protocol is ignored in this stub; in Photon Chat it selects the connection's
        /// transport.
        /// </summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp) { this.listener = listener; }

        /// <summary>
        /// Has no effect in this stub, unlike Photon Chat, where it makes a background thread send
        /// the outgoing commands.
        /// </summary>
        public bool UseBackgroundWorkerForSending { get; set; }
        public string ChatRegion { get; set; } = "EU";
        public ChatState State { get; private set; }
        public bool CanChat { get { return State == ChatState.ConnectedToFrontEnd; } }
        public Dictionary<string, ChatChannel> PublicChannels { get; } = new Dictionary<string, ChatChannel>();

        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (State == ChatState.ConnectingToFrontEnd || CanChat) return false;
            userId = string.IsNullOrEmpty(authValues?.UserId) ? Guid.NewGuid().ToString() : authValues.UserId;
            Change(ChatState.ConnectingToFrontEnd);
            inbox.Add(() =>
            {
                server.Add(this);
                status = ChatUserStatus.Online;
                hasStatusMessage = false;
                statusMessage = null;
                State = ChatState.ConnectedToFrontEnd;
                listener.OnChatStateChange(State);
                listener.OnConnected();
                TellFriends();
            });
            return true;
        }

        public void Disconnect()
        {
            if (State != ChatState.ConnectingToFrontEnd && State != ChatState.ConnectedToFrontEnd) return;
            inbox.Clear();
            if (server.Remove(this))
            {
                status = ChatUserStatus.Offline;
                hasStatusMessage = false;
                statusMessage = null;
                TellFriends();
            }
            channels.Clear();
            PublicChannels.Clear();
            Change(ChatState.Disconnected);
            inbox.Add(listener.OnDisconnected);
        }

        /// <summary>Hands what the server sent to the listener.</summary>
        public void Service()
        {
            for (int n = inbox.Count; n > 0 && inbox.Count > 0; n--)
            {
                Action message = inbox[0];
                inbox.RemoveAt(0);
                message();
            }
        }

        public bool Subscribe(string[] channels)
        {
            if (!CanChat) return false;
            this.channels.UnionWith(channels);
            inbox.Add(() =>
            {
                foreach (string c in channels) PublicChannels[c] = new ChatChannel();
                listener.OnSubscribed(channels, channels.Select(c => true).ToArray());
            });
            return true;
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!CanChat) return false;
            this.channels.ExceptWith(channels);
            inbox.Add(() =>
            {
                foreach (string c in channels) PublicChannels.Remove(c);
                listener.OnUnsubscribed(channels);
            });
            return true;
        }

        public bool PublishMessage(string channelName, object message, bool forwardAsWebhook = false)
        {
            if (!CanChat || !PublicChannels.ContainsKey(channelName)) return false;
            foreach (ChatClient c in server.Where(c => c.channels.Contains(channelName)))
                c.Send(l => l.OnGetMessages(channelName, new[] { userId }, new[] { message }));
            return true;
        }

        /// <summary>Goes to the user, if connected, and back to the sender, as the server echoes it.</summary>
        public bool SendPrivateMessage(string target, object message)
        {
            if (!CanChat) return false;
            string channel = userId + ":" + target;
            foreach (ChatClient c in server.Where(c => c == this || c.userId == target).ToArray())
                c.Send(l => l.OnPrivateMessage(userId, message, channel));
            return true;
        }

        public bool AddFriends(string[] friends)
        {
            if (!CanChat) return false;
            this.friends.UnionWith(friends);
            foreach (ChatClient c in server.Where(c => c != this && friends.Contains(c.userId)))
                c.Report(this);
            return true;
        }

        public bool SetOnlineStatus(int status, object message)
        {
            if (!CanChat) return false;
            this.status = status;
            statusMessage = message;
            hasStatusMessage = true;
            TellFriends();
            return true;
        }

        void Change(ChatState state)
        {
            State = state;
            inbox.Add(() => listener.OnChatStateChange(state));
        }

        void Send(Action<IChatClientListener> message) { inbox.Add(() => message(listener)); }

        /// <summary>This user's status, to every connected user who has it among their friends.</summary>
        void TellFriends()
        {
            foreach (ChatClient c in server.Where(c => c != this && c.friends.Contains(userId)))
                Report(c);
        }

        void Report(ChatClient to)
        {
            string user = userId;
            int s = status;
            bool got = hasStatusMessage;
            object m = statusMessage;
            to.Send(l => l.OnStatusUpdate(user, s, got, m));
        }
    }
}
