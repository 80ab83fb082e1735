using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Base of the pickups in the world (ammo, weapons, clothing, health, crates): shown or hidden,
/// crated or dropped, and registered with the local player for comparison.
/// </summary>
public class WorldPickup : Photon.PunBehaviour, IWorldPickup
{
    protected bool isHidden;
    protected bool wasHidden;
    protected bool isSetUp;
    protected bool hasVisual;
    protected int crateId = -1;
    protected Vector3 syncedPosition;
    protected Vector3 scenePosition;
    protected Quaternion syncedRotation;
    protected Quaternion sceneOrientation;
    [SerializeField]
    protected WorldPickupTrigger pickupTrigger;

    private bool wasCrated;

    /// <summary>Where the map placed it, which is also where it is until it moves.</summary>
    protected virtual void Awake()
    {
        scenePosition = syncedPosition = transform.position;
        sceneOrientation = syncedRotation = transform.rotation;
    }

    /// <summary>On the master, a pickup that nothing set up (the map's own) gets its loot where the map put it.</summary>
    protected void Start()
    {
        if (PhotonNetwork.isMasterClient)
            RecoverSetup();
    }

    /// <summary>
    /// As AmmoPickup's: the visibility is applied when the hidden or crated state changes, a crated
    /// pickup hidden but still to be taken; the master hides what falls below y = -100. A pickup set
    /// up gets its model first (in AR mode SetUp builds it).
    /// </summary>
    protected virtual void Update()
    {
        if (isSetUp && !hasVisual && !ArMatchManager.inArMode)
            SetUpVisual();
        bool isCrated = crateId != -1;
        if (isHidden != wasHidden || isCrated != wasCrated)
        {
            if (isHidden || isCrated) Hide(); else Show();
            if (!isHidden)
            {
                if (isCrated) pickupTrigger.Enable();
                transform.position = syncedPosition;
                transform.rotation = syncedRotation;
            }
            wasHidden = isHidden;
            wasCrated = isCrated;
        }
        if (PhotonNetwork.isMasterClient && transform.position.y < -100f)
            isHidden = true;
    }

    protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(isHidden);
            stream.SendNext(crateId);
            stream.SendNext(syncedPosition);
            stream.SendNext(syncedRotation);
        }
        else
        {
            isHidden = (bool)stream.ReceiveNext();
            crateId = (int)stream.ReceiveNext();
            syncedPosition = (Vector3)stream.ReceiveNext();
            syncedRotation = (Quaternion)stream.ReceiveNext();
        }
    }

    protected virtual void SetUpVisual()
    {
    }

    public virtual void RecoverSetup()
    {
    }

    public virtual void RegisterWithPlayer(NetworkedPlayer player)
    {
    }

    public virtual void DeregisterWithPlayer(NetworkedPlayer player)
    {
    }

    protected void Hide()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            r.enabled = false;
        pickupTrigger.Disable();
    }

    protected void Show()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            r.enabled = true;
        pickupTrigger.Enable();
    }

    /// <summary>Out of its crate (taken from it).</summary>
    protected void Uncrate()
    {
        PhotonView crateView = crateId != -1 ? PhotonView.Find(crateId) : null;
        if (crateView != null && crateView.GetComponent<CratePickup>() != null)
            crateView.GetComponent<CratePickup>().contents.Remove(this);
        crateId = -1;
    }

    /// <summary>Master: into the crate of that view, at its place, where it is hidden but can still be taken.</summary>
    public void PutInCrate(int crateViewId, Vector3 position)
    {
        if (!PhotonNetwork.isMasterClient) return;
        crateId = crateViewId;
        Drop(position, Quaternion.identity, true);
    }

    /// <summary>Shown where it is left; out of its crate unless it lies there with the crate (fromCrate).</summary>
    public virtual void Drop(Vector3 position, Quaternion rotation, bool fromCrate)
    {
        if (!fromCrate) Uncrate();
        syncedPosition = transform.position = position;
        syncedRotation = transform.rotation = rotation;
        isHidden = false;
    }

    protected void DisableShadows()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            r.shadowCastingMode = ShadowCastingMode.Off;
    }

    protected void MaximizeBoundsForAR()
    {
        Util.MaximizeBoundsForAR(gameObject);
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
        return this;
    }

    public WorldDinosaur GetWorldDinosaur()
    {
        return null;
    }
}
