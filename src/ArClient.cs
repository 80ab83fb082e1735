/*
 * Per-player AR match state synced through Photon. The owner writes ready, readyForSync,
 * doneScanning and syncProgress on each serialization, and others read them back in the same
 * order. On enable, the object registers with ArMatchManager, names itself after its owner, and
 * stores itself in the static mine field when owned locally.
 */
using UnityEngine;
using Photon;

public class ArClient : PunBehaviour
{
    public bool ready;
    public bool readyForSync;
    public bool doneScanning;
    public float syncProgress;

    public static ArClient mine;

    private void OnEnable()
    {
        if (photonView.owner == PhotonNetwork.player) mine = this;
        name = string.Format("ArClient ({0})", photonView.owner.NickName);
        ArMatchManager.Instance.RegisterClient(this);

        // Master client just does it's thing
        if (photonView.owner == PhotonNetwork.masterClient)
        {
            // The master client's entry starts at full sync progress.
            syncProgress = 1f;
        }
    }

    private void OnDisable()
    {
        // Skips unregistering when the manager is already gone.
        if (ArMatchManager.Instance != null) ArMatchManager.Instance.UnregisterClient(this);
    }

    protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // The write order must match the read order below.
            stream.SendNext(ready);
            stream.SendNext(readyForSync);
            stream.SendNext(doneScanning);
            stream.SendNext(syncProgress);
        }
        else
        {
            ready =             (bool)stream.ReceiveNext();
            readyForSync =      (bool)stream.ReceiveNext();
            doneScanning =      (bool)stream.ReceiveNext();
            syncProgress =      (float)stream.ReceiveNext();
        }
    }

    public void ToggleReady()
    {
        ready = !ready;
    }

    public void ReadyForSync()
    {
        readyForSync = true;
    }
}
