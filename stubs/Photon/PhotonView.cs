// Stand-in for PUN classic's PhotonView, its base classes (Photon.MonoBehaviour, Photon.PunBehaviour
// with the callbacks the game overrides), RPCs and the serialize stream. An RPC to everyone, to the
// master or to this client's player runs here at once, by reflection on the [PunRPC] methods of the
// view's object, of any access; one to another client a test plays (OtherClient) is kept in its list,
// and without such clients the others are nobody. Each send tick the components of this client's
// views get OnPhotonSerializeView with a writing stream, whose data the other clients keep; a reading stream
// (new PhotonStream(false, data)) gives a copy what was written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
    }
}

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID;
    public int ownerId;

    void Awake()
    {
        // A view of a scene: the scene's ids are given as the scene wakes.
        if (viewID == 0) viewID = PhotonNetwork.NextViewId();
    }

    public PhotonPlayer owner
    {
        get { return ownerId > 0 && ownerId == PhotonNetwork.player.ID ? PhotonNetwork.player : PhotonNetwork.playerList.FirstOrDefault(p => ownerId > 0 && p.ID == ownerId); }
    }

    /// <summary>This client's own view, or one whose owner is not in the room (a scene's) while this client is the master.</summary>
    public bool isMine { get { return owner == PhotonNetwork.player || (owner == null && PhotonNetwork.isMasterClient); } }

    public void TransferOwnership(int newOwnerId) { ownerId = newOwnerId; }

    public static PhotonView Find(int viewID)
    {
        return FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewID);
    }

    public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (target == PhotonTargets.MasterClient ? PhotonNetwork.isMasterClient : target != PhotonTargets.Others)
            Execute(methodName, parameters ?? new object[0]);
        foreach (PhotonPlayer p in PhotonNetwork.playerList)
            if (p != PhotonNetwork.player && (target != PhotonTargets.MasterClient || p.isMasterClient)) RPC(methodName, p, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer != null && targetPlayer == PhotonNetwork.player) Execute(methodName, parameters ?? new object[0]);
        else targetPlayer?.client?.rpcs.Add((viewID, methodName, parameters ?? new object[0]));
    }

    internal void Execute(string methodName, object[] parameters)
    {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo m in Methods(mb.GetType(), methodName))
            {
                object[] args = m.IsDefined(typeof(PunRPC), true) ? Arguments(m.GetParameters(), parameters) : null;
                if (args == null) continue;
                m.Invoke(mb, args);
                found = true;
                break;
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewID + " has no [PunRPC] method \"" + methodName + "\" that takes ("
                + string.Join(", ", parameters.Select(p => p == null ? "null" : p.GetType().Name)) + ").");
    }

    /// <summary>The arguments as the method takes them (an enum as its number or the other way round); null if they don't fit.</summary>
    static object[] Arguments(ParameterInfo[] ps, object[] given)
    {
        if (ps.Length != given.Length) return null;
        var args = new object[given.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            Type t = ps[i].ParameterType;
            object v = given[i];
            if (v == null ? !t.IsValueType : t.IsInstanceOfType(v)) args[i] = v;
            else if (t.IsEnum && v.GetType() == Enum.GetUnderlyingType(t)) args[i] = Enum.ToObject(t, v);
            else if (v is Enum && t == Enum.GetUnderlyingType(v.GetType())) args[i] = Convert.ChangeType(v, t);
            else return null;
        }
        return args;
    }

    internal void Serialize(PhotonStream stream)
    {
        foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
            foreach (MethodInfo m in Methods(mb.GetType(), "OnPhotonSerializeView").Where(m => m.GetParameters().Length == 2).Take(1))
                m.Invoke(mb, new object[] { stream, new PhotonMessageInfo() });
        if (stream.isWriting)
            foreach (PhotonPlayer p in PhotonNetwork.playerList)
                if (p.client != null) p.client.views[viewID] = stream.data.ToArray();
    }

    static IEnumerable<MethodInfo> Methods(Type type, string name)
    {
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.Name == name) yield return m;
    }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public struct PhotonMessageInfo { }

public class PhotonStream
{
    internal readonly List<object> data = new List<object>();
    int read;

    /// <summary>A stream to write, or one that reads what another client wrote.</summary>
    public PhotonStream(bool write, params object[] data)
    {
        isWriting = write;
        if (data != null) this.data.AddRange(data);
    }

    public bool isWriting { get; private set; }

    public void SendNext(object obj) { data.Add(obj); }

    public object ReceiveNext() { return data[read++]; }

    public object[] ToArray() { return data.ToArray(); }
}
