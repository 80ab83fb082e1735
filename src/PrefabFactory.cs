using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the heads, weapons, clothing, ragdolls and pickup indicators the game shows. What exists
/// comes from the catalogue shipped in Resources (Catalogue.json): the heads, the weapons with their
/// descriptors and the clothing with its stats. The models are blank placeholders: one template per
/// id, kept under an inactive holder, of which ObjectPoolManager hands out copies.
/// </summary>
public class PrefabFactory : Singleton<PrefabFactory>
{
	[Serializable]
	public class PrefabEntry
	{
		public string id;
		public string charName;
		public bool male;
		public Color skinColor = Color.white;
		public Head.UnlockDefinition[] unlockDefinitions = new Head.UnlockDefinition[0];
	}

	[Serializable]
	private class ClothingEntry
	{
		public string id;
		public Clothing.Type type;
		public Rarity rarity;
		public Clothing.UnlockType unlockType;
		public float armorStat;
		public float speedStat;
	}

	[Serializable]
	private class Catalogue
	{
		public string defaultWeapon;
		public PrefabEntry[] heads;
		public Weapon.WeaponDescriptor[] weapons;
		public ClothingEntry[] clothing;
	}

	private static Catalogue catalogue;

	/// <summary>The indicator shown where ammo or health is picked up.</summary>
	[SerializeField]
	private AmmoPickupUI pickupUIPrefab;

	private Transform templateHolder;
	private readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>();
	private readonly Dictionary<Material, Material> itemMaterials = new Dictionary<Material, Material>();

	private static Catalogue Data
	{
		get
		{
			if (catalogue == null)
			{
				catalogue = JsonUtility.FromJson<Catalogue>(Resources.Load<TextAsset>("Catalogue").text);
			}
			return catalogue;
		}
	}

	public PrefabEntry[] headEntries
	{
		get { return Data.heads; }
	}

	internal static PrefabEntry[] HeadEntries()
	{
		return Data.heads;
	}

	internal static string[] ClothingIds()
	{
		return Array.ConvertAll(Data.clothing, c => c.id);
	}

	internal static PrefabEntry HeadEntry(string id)
	{
		return Array.Find(Data.heads, e => e.id == id);
	}

	internal static Weapon.WeaponDescriptor DefaultWeapon()
	{
		return Array.Find(Data.weapons, w => w.baseId == Data.defaultWeapon);
	}

	/// <summary>The catalogue's descriptor of that weapon as JSON, which makes a new copy each time it is read.</summary>
	internal static string WeaponJson(string id)
	{
		return JsonUtility.ToJson(Array.Find(Data.weapons, w => w.baseId == id));
	}

	/// <summary>A random weapon of that rarity (COUNT: any), as JSON; never the bare hands.</summary>
	public string GetWeaponDescriptor(Rarity ofRarity)
	{
		return JsonUtility.ToJson(RandomWeapon(ofRarity, null));
	}

	public string GetWeaponDescriptor(Rarity ofRarity, Weapon.Type ofType)
	{
		return JsonUtility.ToJson(RandomWeapon(ofRarity, ofType));
	}

	public string RandomLightPrefabId()
	{
		return RandomWeapon(Rarity.COUNT, Weapon.Type.LIGHT).baseId;
	}

	public GameObject CreateWeaponPrefab(Rarity ofRarity)
	{
		return CreateWeaponPrefab(RandomWeapon(ofRarity, null).baseId);
	}

	/// <summary>A pooled weapon model carrying the catalogue's descriptor; null for an unknown id.</summary>
	public GameObject CreateWeaponPrefab(string id)
	{
		return CreatePooled(id);
	}

	/// <summary>The combo descriptor a new item of that id makes, as JSON; null for an unknown id.</summary>
	public string GetClothingDescriptor(string id)
	{
		GameObject item = CreateClothingPrefab(id);
		if (item == null)
		{
			return null;
		}
		Clothing clothing = item.GetComponent<Clothing>();
		clothing.Generate();
		string json = JsonUtility.ToJson(clothing.comboDescriptor);
		clothing.Recycle();
		return json;
	}

	/// <summary>
	/// A random item of that rarity (COUNT: any) and type. lootOnly leaves out the items that are
	/// unlocked rather than found; anyRarity falls back on the other rarities when none has that
	/// one. Null when nothing is left.
	/// </summary>
	public string RandomArmorPrefabId(Rarity ofRarity, Clothing.Type ofType, bool lootOnly, bool anyRarity)
	{
		Predicate<ClothingEntry> fits = c => c.type == ofType && (!lootOnly || c.unlockType == Clothing.UnlockType.NONE);
		ClothingEntry found = Pick(Array.FindAll(Data.clothing, c => fits(c) && (ofRarity == Rarity.COUNT || c.rarity == ofRarity)));
		if (found == null && anyRarity)
		{
			found = Pick(Array.FindAll(Data.clothing, fits));
		}
		return found == null ? null : found.id;
	}

	/// <summary>A pooled clothing item; null for an unknown id.</summary>
	public GameObject CreateClothingPrefab(string id)
	{
		return CreatePooled(id);
	}

	/// <summary>The material world items are drawn with: one shared copy per source material.</summary>
	public Material ItemMaterial(Material source)
	{
		if (source == null || itemMaterials.ContainsValue(source))
		{
			return source;
		}
		Material item;
		if (!itemMaterials.TryGetValue(source, out item))
		{
			item = new Material(source);
			item.name = source.name + " (Item)";
			itemMaterials[source] = item;
		}
		return item;
	}

	/// <summary>A new material like the source, in the skin colour; the source may be destroyed after.</summary>
	public Material SkinMaterial(Color color, Material source)
	{
		Material skin = new Material(source);
		skin.color = color;
		return skin;
	}

	public void CreatePickupUI(AmmoPickupUI.IndicatorType type, int amount, Vector3 position)
	{
		GameObject indicator = ObjectPoolManager.CreatePooled(pickupUIPrefab.gameObject, position, Quaternion.identity);
		indicator.GetComponent<AmmoPickupUI>().Indicate(type, amount);
	}

	/// <summary>A networked crate (the registered "CratePickup" prefab).</summary>
	public CratePickup CreateCrate(Vector3 position, Quaternion rotation)
	{
		return PhotonNetwork.Instantiate("CratePickup", position, rotation, 0).GetComponent<CratePickup>();
	}

	/// <summary>An empty ragdoll that the body's model is handed to (Body.Ragdollify).</summary>
	public GameObject CreateRagdoll()
	{
		GameObject ragdoll = new GameObject("Ragdoll");
		ragdoll.AddComponent<Rigidbody>();
		return ragdoll;
	}

	private static Weapon.WeaponDescriptor RandomWeapon(Rarity ofRarity, Weapon.Type? ofType)
	{
		return Pick(Array.FindAll(Data.weapons, w => w.baseId != Data.defaultWeapon
			&& (ofRarity == Rarity.COUNT || w.rarity == ofRarity) && (ofType == null || w.type == ofType)));
	}

	private static T Pick<T>(T[] choices) where T : class
	{
		return choices.Length == 0 ? null : choices[UnityEngine.Random.Range(0, choices.Length)];
	}

	private GameObject CreatePooled(string id)
	{
		GameObject template;
		if (id == null)
		{
			return null;
		}
		if (!templates.TryGetValue(id, out template) || template == null)
		{
			template = BuildTemplate(id);
			if (template == null)
			{
				return null;
			}
			templates[id] = template;
		}
		return ObjectPoolManager.CreatePooled(template, Vector3.zero, Quaternion.identity);
	}

	/// <summary>
	/// A weapon is its model with a "consumable" part for the ranged ones. A clothing item holds a
	/// part per gender (a shirt's with bare arms in skin), and points at a separate world model.
	/// </summary>
	private GameObject BuildTemplate(string id)
	{
		if (templateHolder == null)
		{
			templateHolder = Node(transform, "templates");
			templateHolder.gameObject.SetActive(false);
		}
		Weapon.WeaponDescriptor weaponEntry = Array.Find(Data.weapons, w => w.baseId == id);
		if (weaponEntry != null)
		{
			Weapon weapon = Part<Weapon>(templateHolder, id);
			weapon.descriptor = JsonUtility.FromJson<Weapon.WeaponDescriptor>(JsonUtility.ToJson(weaponEntry));
			weapon.thumbnailImg = Resources.Load<Sprite>(id);
			if (weaponEntry.type != Weapon.Type.MELEE)
			{
				weapon.consumableObject = Part<MeshRenderer>(weapon.transform, "consumable").gameObject;
			}
			return weapon.gameObject;
		}
		ClothingEntry entry = Array.Find(Data.clothing, c => c.id == id);
		if (entry == null)
		{
			return null;
		}
		Clothing clothing = Node(templateHolder, id).gameObject.AddComponent<Clothing>();
		clothing.id = id;
		clothing.type = entry.type;
		clothing.rarity = entry.rarity;
		clothing.unlockType = entry.unlockType;
		clothing.armorStat = entry.armorStat;
		clothing.speedStat = entry.speedStat;
		clothing.thumbnailImg = Resources.Load<Sprite>(id);
		foreach (bool male in new bool[] { true, false })
		{
			ClothingPart part = Part<ClothingPart>(clothing.transform, male ? "male" : "female");
			part.type = entry.type;
			part.male = male;
			if (entry.type == Clothing.Type.SHIRT)
			{
				Part<SkinPart>(part.transform, "arms");
			}
		}
		clothing.worldModel = Part<MeshRenderer>(templateHolder, id + " (world)").gameObject;
		return clothing.gameObject;
	}

	/// <summary>A blank child object at that local position.</summary>
	internal static Transform Node(Transform parent, string name, Vector3 localPosition = default(Vector3))
	{
		Transform node = new GameObject(name).transform;
		node.SetParent(parent, false);
		node.localPosition = localPosition;
		return node;
	}

	/// <summary>A drawn child piece (a blank renderer), carrying the component T.</summary>
	internal static T Part<T>(Transform parent, string name) where T : Component
	{
		GameObject part = Node(parent, name).gameObject;
		MeshRenderer renderer = part.AddComponent<MeshRenderer>();
		return renderer as T ?? part.AddComponent<T>();
	}
}
