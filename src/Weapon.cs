using System;
using UnityEngine;

/// <summary>
/// A weapon model, pooled: held by a body, shown in a pickup or a HUD slot. Its descriptor carries the
/// stats; the catalogue (PrefabFactory) holds one per weapon id.
/// </summary>
public class Weapon : MonoBehaviour
{
	public enum Type
	{
		MELEE,
		LIGHT,
		MEDIUM,
		HEAVY
	}

	public enum Effect
	{
		NONE,
		STUN,
		DINO
	}

	public enum WeaponType
	{
		MEELE,
		RANGED
	}

	[Serializable]
	public class WeaponDescriptor
	{
		public Type type;
		public Rarity rarity;
		public string baseId;
		public int worldCounterpartId = -1;
		public bool isReward;
		public int capacity;
		public float damageStat;
		public float rateOfFireStat;
		public float _actualDamage;
		public float _actualPeriod;
		public float _actualAngle;
		public int bursts = 1;
		public int spreadShots = 1;
		public E_EFFECTTYPE projectileType;
		public E_EFFECTTYPE meleeImpactEffect;
		public float _actualMeleeReach;
		public float _actualMeleeCloseBreadth;
		public float _actualMeleeFarBreadth;
		public string animationTrigger;
		public float animationDelay;
		public GameSound shotSound;
		public float shotVolume = 1f;
		public bool silenced;
		public Effect effect;
	}

	/// <summary>The bare hands every player starts with; it has no pickup in the world.</summary>
	public static WeaponDescriptor defaultDescriptor
	{
		get { return PrefabFactory.DefaultWeapon(); }
	}

	public WeaponDescriptor descriptor;

	public Sprite thumbnailImg;

	public bool needsAnimatorRebind;

	/// <summary>The part that goes with the ammo (magazine, rocket): hidden while there is none.</summary>
	[SerializeField]
	internal GameObject consumableObject;

	public Type type
	{
		get { return descriptor.type; }
	}

	/// <summary>The model for the descriptor's weapon, carrying that descriptor; null for an unknown weapon.</summary>
	public static Weapon CreateFromDescriptor(WeaponDescriptor descriptor)
	{
		GameObject model = descriptor == null ? null : PrefabFactory.Instance.CreateWeaponPrefab(descriptor.baseId);
		if (model == null)
		{
			return null;
		}
		Weapon weapon = model.GetComponent<Weapon>();
		weapon.descriptor = descriptor;
		return weapon;
	}

	/// <summary>Gives this weapon a new descriptor of its own, with the catalogue's stats.</summary>
	public void Generate()
	{
		descriptor = JsonUtility.FromJson<WeaponDescriptor>(PrefabFactory.WeaponJson(descriptor.baseId));
	}

	public void Recycle()
	{
		ShowConsumableObject(true);
		foreach (ClothingPart part in GetComponentsInChildren<ClothingPart>(true))
		{
			part.gameObject.SetActive(true);
		}
		ObjectPoolManager.DestroyPooled(gameObject);
	}

	public void Animate()
	{
		Animator animator = GetComponentInChildren<Animator>();
		if (animator != null)
		{
			animator.SetTrigger("Fire");
		}
	}

	public void ShowConsumableObject(bool show)
	{
		if (consumableObject != null)
		{
			consumableObject.SetActive(show);
		}
	}

	/// <summary>Hides what the model carries for the body (hands, sleeves) when it lies on its own.</summary>
	public void HideClothingParts()
	{
		foreach (ClothingPart part in GetComponentsInChildren<ClothingPart>(true))
		{
			part.gameObject.SetActive(false);
		}
	}
}
