using System;
using UnityEngine;

/// <summary>
/// A clothing or armour item, pooled: its parts (ClothingPart, one set per gender) are worn by a body,
/// its world model stands in a pickup or a menu. A combo descriptor names the items worn together and
/// carries the armour and speed stats that the wearer adds up.
/// </summary>
public class Clothing : MonoBehaviour
{
	public enum Type
	{
		HEAD_ARMOR,
		MASK,
		BODY_ARMOR,
		LEG_ARMOR,
		SHOES,
		BACKPACK,
		SHIRT,
		COUNT
	}

	public enum UnlockType
	{
		NONE,
		LOOTBOX,
		FACEBOOK_LIKE,
		TWITTER_FOLLOW,
		RATE_US,
		YOUTUBE_SUBSCRIBE,
		SHARE_SOCIAL
	}

	[Serializable]
	public class ClothingDescriptor
	{
		public string id;
	}

	[Serializable]
	public class ClothingComboDescriptor
	{
		public Type type;
		public Rarity rarity;
		public ClothingDescriptor[] clothingParts;
		public float armorStat;
		public float speedStat;
		public int worldCounterpartId = -1;
	}

	// Each upgrade level bought in the store adds this much to the summed stats.
	private const float armorPerLevel = 0.1f;
	private const float speedPerLevel = 0.05f;

	public string id;
	public Type type;
	public Rarity rarity;
	public UnlockType unlockType;
	public float armorStat;
	public float speedStat;
	public ClothingComboDescriptor comboDescriptor;
	public Sprite thumbnailImg;
	public GameObject worldModel;

	public static float ArmorBonus(int armorLevel)
	{
		return armorLevel * armorPerLevel;
	}

	public static float SpeedBonus(int speedLevel)
	{
		return speedLevel * speedPerLevel;
	}

	/// <summary>The share of damage taken off: 0 with no armour, one half at 1, never all of it.</summary>
	public static float ActualArmor(float armor)
	{
		return armor / (armor + 1f);
	}

	/// <summary>The walking speed multiplier.</summary>
	public static float ActualSpeed(float speed)
	{
		return 1f + speed;
	}

	/// <summary>The camera's field of view multiplier.</summary>
	public static float ActualVisibility(float visibility)
	{
		return 1f + visibility;
	}

	/// <summary>A random armour slot: head, mask, body, legs, shoes and, if asked, the backpack.</summary>
	public static Type RandomArmorType(bool withBackpack)
	{
		return (Type)UnityEngine.Random.Range(0, withBackpack ? (int)Type.BACKPACK + 1 : (int)Type.BACKPACK);
	}

	/// <summary>The world models of a combo's items under one object; null if none of them is known.</summary>
	public static GameObject CreateWorldModelFromDescriptor(ClothingComboDescriptor combo)
	{
		GameObject root = null;
		foreach (ClothingDescriptor part in combo.clothingParts)
		{
			GameObject item = PrefabFactory.Instance.CreateClothingPrefab(part.id);
			if (item == null)
			{
				continue;
			}
			Clothing clothing = item.GetComponent<Clothing>();
			if (clothing.worldModel != null)
			{
				if (root == null)
				{
					root = new GameObject(combo.type.ToString());
				}
				Instantiate(clothing.worldModel, root.transform, false);
			}
			clothing.Recycle();
		}
		return root;
	}

	/// <summary>Unlocked items are kept in PlayerPrefs under their id, as the game's defaults are.</summary>
	public static void UnlockId(string clothingId)
	{
		PlayerPrefs.SetInt(clothingId, 1);
	}

	public bool IsUnlocked()
	{
		return unlockType == UnlockType.NONE || PlayerPrefs.GetInt(id, 0) == 1;
	}

	/// <summary>Gives this item a new combo descriptor of its own: this item alone, with its stats.</summary>
	public void Generate()
	{
		comboDescriptor = new ClothingComboDescriptor();
		comboDescriptor.type = type;
		comboDescriptor.rarity = rarity;
		comboDescriptor.armorStat = armorStat;
		comboDescriptor.speedStat = speedStat;
		comboDescriptor.clothingParts = new ClothingDescriptor[] { new ClothingDescriptor { id = id } };
	}

	public void Recycle()
	{
		ObjectPoolManager.DestroyPooled(gameObject);
	}
}
