using UnityEngine;

/// <summary>
/// Something in the world a player can go to and take: a pickup or a dinosaur to mount.
/// </summary>
public interface IWorldPickup
{
    bool IsHidden();
    Vector3 GetPosition();
    WorldPickup GetWorldPickup();
    WorldDinosaur GetWorldDinosaur();
}
