using System;
using UnityEngine;

/// <summary>
/// A dinosaur standing in the world that a player can mount; the master decides who rides it, and
/// hides it while it is ridden (its state reaches the other clients through its view). Its trigger
/// offers it to the players who walk near.
/// </summary>
public class WorldDinosaur : Photon.PunBehaviour, IWorldPickup
{
    public enum Type { NONE, RAPTOR, TRICERATOPS, TREX }

    public Type dinoType;
    /// <summary>The body of its kind, which a rider carries a copy of.</summary>
    [HideInInspector]
    public BaseDinosaur basePrefab;
    public float currentHealth = 1f;
    /// <summary>Ridden, or dead.</summary>
    [HideInInspector]
    public bool isHidden;
    private bool wasHidden;

    void Awake()
    {
        basePrefab = BaseDinosaur.Prefab(dinoType);
        if (basePrefab != null)
            currentHealth = basePrefab.health;
        foreach (Collider c in GetComponentsInChildren<Collider>(true))
            ColliderDictionaryManager.Instance.Register<IWorldPickup>(c, this);
    }

    void OnDestroy()
    {
        foreach (Collider c in GetComponentsInChildren<Collider>(true))
            ColliderDictionaryManager.Instance.Deregister<IWorldPickup>(c);
    }

    void Update()
    {
        if (isHidden == wasHidden)
            return;
        wasHidden = isHidden;
        foreach (Collider c in GetComponentsInChildren<Collider>(true))
            c.enabled = !isHidden;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            r.enabled = !isHidden;
        // A disabled trigger sends no exit: the prompt lets it go here.
        if (isHidden && NetworkedPlayer.myPlayer != null)
            NetworkedPlayer.myPlayer.DeregisterDinosaurForPrompt(this);
    }

    void OnTriggerEnter(Collider other)
    {
        NetworkedPlayer player;
        if (ColliderDictionaryManager.Instance.TryGet(other, out player))
            player.RegisterDinosaurForPrompt(this);
    }

    void OnTriggerExit(Collider other)
    {
        NetworkedPlayer player;
        if (ColliderDictionaryManager.Instance.TryGet(other, out player))
            player.DeregisterDinosaurForPrompt(this);
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(isHidden);
            stream.SendNext(currentHealth);
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
        }
        else
        {
            isHidden = (bool)stream.ReceiveNext();
            currentHealth = (float)stream.ReceiveNext();
            ForcePlacement((Vector3)stream.ReceiveNext(), (Quaternion)stream.ReceiveNext());
        }
    }

    /// <summary>The ridden copy starts in this dino's animation state (states are named after the rider's).</summary>
    public void MatchAnimations(BaseDinosaur dino)
    {
        Animator from = GetComponentInChildren<Animator>(), to = dino.GetComponentInChildren<Animator>();
        if (from == null || to == null)
            return;
        AnimatorStateInfo state = from.GetCurrentAnimatorStateInfo(0);
        foreach (NetworkedPlayer.AnimationState s in Enum.GetValues(typeof(NetworkedPlayer.AnimationState)))
            if (state.IsName(s.ToString()))
                to.Play(s.ToString());
        to.speed = from.speed;
    }

    public void ForcePlacement(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }

    /// <summary>Master: that player mounts it, unless it is ridden or dead.</summary>
    [PunRPC]
    protected void Mount(int playerViewId)
    {
        PhotonView player = PhotonView.Find(playerViewId);
        if (!isHidden && player != null)
            player.RPC("MountDino", PhotonTargets.All, photonView.viewID);
    }

    public bool IsHidden()
    {
        return isHidden;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public WorldPickup GetWorldPickup()
    {
        return null;
    }

    public WorldDinosaur GetWorldDinosaur()
    {
        return this;
    }
}
