using UnityEngine;

/// <summary>
/// A dinosaur standing in the world that a player can mount; the master decides who rides it.
/// </summary>
public class WorldDinosaur : Photon.PunBehaviour, IWorldPickup
{
    // TODO [12] the kinds of dinosaur
    public enum Type { NONE }

    public Type dinoType;
    public BaseDinosaur basePrefab;
    public float currentHealth = 1f;

    public void MatchAnimations(BaseDinosaur dino)
    {
        // TODO [12] give the ridden copy this dino's animation state
    }

    public void ForcePlacement(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }

    [PunRPC]
    protected void Mount(int playerViewId)
    {
        // TODO [12] master: let that player mount (RPC MountDino on the player) if nobody rides
    }

    public bool IsHidden()
    {
        return !gameObject.activeSelf;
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
