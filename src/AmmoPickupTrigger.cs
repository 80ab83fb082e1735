/*
 * A trigger volume that asks the local player to collect the linked ammo pickup. It counts how
 * many of a player's colliders are inside, so TryGetAmmo runs only when the count goes from zero
 * to one. Only players whose photon view is mine are tracked. Enable and Disable move the trigger
 * into place or far away instead of switching the component.
 */
using UnityEngine;
using System.Collections.Generic;

public class AmmoPickupTrigger : WorldPickupTrigger
{
    [SerializeField]
    private AmmoPickup ammoPickup;

    private Dictionary<NetworkedPlayer, int> playerContacts = new Dictionary<NetworkedPlayer, int>();

    protected override void OnTriggerEnter(Collider other)
    {
        NetworkedPlayer player;
        if (ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(other, out player))
        {
            if (player != null && player.photonView.isMine)
            {
                if (playerContacts.ContainsKey(player))
                {
                    playerContacts[player] = playerContacts[player] + 1;
                }
                else
                {
                    playerContacts.Add(player, 1);

                    // Only the first collider to enter makes a request; later overlapping
                    // colliders only raise the count.
                    player.TryGetAmmo(ammoPickup);
                }
            }
        }
    }

    /// <summary>
    /// Removes the entry when the player's last collider leaves, so the next entry can request ammo again.
    /// </summary>
    protected override void OnTriggerExit(Collider other)
    {
        NetworkedPlayer player;
        if (ColliderDictionaryManager.Instance.TryGet<NetworkedPlayer>(other, out player))
        {
            if (player != null && player.photonView.isMine && playerContacts.ContainsKey(player))
            {
                playerContacts[player] = playerContacts[player] - 1;
                if (playerContacts[player] == 0)
                {
                    playerContacts.Remove(player);
                }
            }
        }
    }

    public void Enable()
    {
        // Puts the trigger back at the pickup's origin.
        transform.localPosition = Vector3.zero;
    }

    public void Disable()
    {
        // Moves the trigger 1000 units along each axis, away from any player.
        transform.localPosition = Vector3.one * 1000f;
    }
}
