using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The AR match: the game is in AR mode while its scene is up. In the room (joined before or after
/// its scene loads) it puts the local player's ArClient there; it keeps every player's, and play is
/// frozen until each of them is ready. Leaving the room leaves AR mode, and its parts go with it.
/// </summary>
public class ArMatchManager : MonoBehaviour
{
    public static bool inArMode;
    public static bool freeze;

    public static ArMatchManager Instance { get; private set; }

    private readonly List<ArClient> clients = new List<ArClient>();

    void Awake()
    {
        Instance = this;
        inArMode = true;
    }

    void OnDestroy()
    {
        Instance = null;
        inArMode = freeze = false;
    }

    void Start()
    {
        if (PhotonNetwork.inRoom) OnJoinedRoom();
    }

    void OnJoinedRoom()
    {
        PhotonNetwork.Instantiate("ArClient", Vector3.zero, Quaternion.identity, 0);
    }

    void OnLeftRoom()
    {
        GameController.arMode = false;
        GameController.SetShadowDistance(false);
        Destroy(gameObject);
    }

    void Update()
    {
        freeze = clients.Count == 0 || clients.Exists(c => !c.ready);
    }

    public void RegisterClient(ArClient client)
    {
        if (!clients.Contains(client)) clients.Add(client);
    }

    public void UnregisterClient(ArClient client)
    {
        clients.Remove(client);
    }
}
