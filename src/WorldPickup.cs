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

    protected virtual void Awake()
    {
        // TODO [13] scene pose, trigger lookup
    }

    protected virtual void Update()
    {
        // TODO [13] show/hide on change; SetUpVisual when set up without a visual (non-AR)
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
        // TODO [13] renderers off, trigger disabled
    }

    protected void Show()
    {
        // TODO [13] renderers on, trigger enabled
    }

    protected void Uncrate()
    {
        // TODO [13] leave the crate
        crateId = -1;
    }

    public void Drop(Vector3 position, Quaternion rotation, bool fromCrate)
    {
        // TODO [13] place at the pose and show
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
