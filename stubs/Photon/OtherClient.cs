// Part of the Photon stand-in: another client of the in-process server, played by a test. It makes a
// room before this client joins (so it is the room's master) or joins this client's room. It keeps
// what this client sends it (RPCs, the state of this client's views); its RPCs, its objects' copies and
// their state reach this client through it.
using System.Collections.Generic;
using UnityEngine;

public class OtherClient
{
    public readonly PhotonPlayer player;
    /// <summary>The RPCs this client sent it (the view's id, the method, the arguments), oldest first.</summary>
    public readonly List<(int view, string method, object[] args)> rpcs = new List<(int, string, object[])>();
    /// <summary>The last state each of this client's views sent it, by view id.</summary>
    public readonly Dictionary<int, object[]> views = new Dictionary<int, object[]>();

    OtherClient(string nickName) { player = new PhotonPlayer { NickName = nickName, client = this }; }

    static OtherClient Enter(Room room, string nickName)
    {
        var other = new OtherClient(nickName);
        other.player.ID = ++room.lastActor;
        room.players.Add(other.player);
        return other;
    }

    /// <summary>Its room in the lobby, with the options its game gives it (its map, game type, settings), which this client can then join.</summary>
    public static OtherClient CreateRoom(string nickName, string roomName, string lobby, RoomOptions options = null)
    {
        var room = new Room(roomName, options ?? new RoomOptions(), new TypedLobby(lobby, LobbyType.Default));
        PhotonNetwork.rooms.Add(room);
        return Enter(room, nickName);
    }

    /// <summary>It joins this client's room: OnPhotonPlayerConnected on the next frame.</summary>
    public static OtherClient JoinRoom(string nickName)
    {
        OtherClient other = Enter(PhotonNetwork.room, nickName);
        PhotonNetwork.Later(() => PhotonNetwork.Callback("OnPhotonPlayerConnected", other.player));
        return other;
    }

    /// <summary>Its RPC on this client's copy of the view.</summary>
    public void RPC(PhotonView view, string method, params object[] args) { view.Execute(method, args); }

    /// <summary>This client's copy of an object it instantiated from a registered prefab.</summary>
    public GameObject Instantiate(string prefabName)
    {
        return PhotonNetwork.Instantiate(prefabName, Vector3.zero, Quaternion.identity, player);
    }

    /// <summary>The state it sends for its view, read here by OnPhotonSerializeView.</summary>
    public void Serialize(PhotonView view, params object[] data) { view.Serialize(new PhotonStream(false, data)); }
}
