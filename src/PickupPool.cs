using UnityEngine;

/// <summary>
/// Hands the master client new pickups for the match: network objects from the prefabs the scene
/// registers ("AmmoPickup", "WeaponPickup", "ClothingPickup"), placed out of sight until they are set
/// up and dropped. Null outside a room.
/// </summary>
public class PickupPool : Singleton<PickupPool>
{
	public AmmoPickup NewAmmoPickup()
	{
		return New<AmmoPickup>("AmmoPickup");
	}

	public WeaponPickup NewWeaponPickup()
	{
		return New<WeaponPickup>("WeaponPickup");
	}

	public ClothingPickup NewClothingPickup()
	{
		return New<ClothingPickup>("ClothingPickup");
	}

	private T New<T>(string prefabName) where T : Component
	{
		GameObject pickup = PhotonNetwork.Instantiate(prefabName, Vector3.down * 1000f, Quaternion.identity, 0);
		return pickup == null ? null : pickup.GetComponent<T>();
	}
}
