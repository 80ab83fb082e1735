using System;
using UnityEngine;

/// <summary>
/// A character's head: who the character is (name, gender, skin), how it is unlocked, and the two
/// faces it shows, the normal one and the shooting one. Heads come from the catalogue (PrefabFactory).
/// </summary>
public class Head : MonoBehaviour
{
	public enum UnlockType
	{
		IAP_SINGLE,
		VIP,
		GEMS,
		VIDEOS_WATCHED,
		SHARES,
		FOLLOW_INSTA,
		FOLLOW_FACEBOOK,
		SUBSCRIBE_YOUTUBE,
		IAP_PACK
	}

	[Serializable]
	public class UnlockDefinition
	{
		public UnlockType unlockType;
		public string identifier;
		public int count;
	}

	public string id;
	public string charName;
	public bool male;
	public Color skinColor;
	public UnlockDefinition[] unlockDefinitions;

	/// <summary>Set by a caller that shows the shooting face at once, so Start leaves it.</summary>
	[HideInInspector]
	public bool skipNormalStart;

	[SerializeField]
	private GameObject normalHead;

	[SerializeField]
	private GameObject shootingHead;

	/// <summary>The head with that id, a new object; null for an id the catalogue does not hold.</summary>
	public static Head Create(string id)
	{
		PrefabFactory.PrefabEntry entry = PrefabFactory.HeadEntry(id);
		if (entry == null)
		{
			return null;
		}
		Head head = new GameObject(id).AddComponent<Head>();
		head.id = entry.id;
		head.charName = entry.charName;
		head.male = entry.male;
		head.skinColor = entry.skinColor;
		head.unlockDefinitions = entry.unlockDefinitions;
		head.normalHead = PrefabFactory.Part<SkinPart>(head.transform, "normalHead").gameObject;
		head.shootingHead = PrefabFactory.Part<SkinPart>(head.transform, "shootingHead").gameObject;
		head.shootingHead.SetActive(false);
		return head;
	}

	/// <summary>The head chosen in the menu (PlayerPrefs "selectedHead"), else the player's default one.</summary>
	public static string SelectedHeadId()
	{
		string id = PlayerPrefs.GetString("selectedHead", string.Empty);
		if (PrefabFactory.HeadEntry(id) == null)
		{
			id = PlayerPrefs.GetString("defaultHeadId", string.Empty);
		}
		return PrefabFactory.HeadEntry(id) != null ? id : PrefabFactory.HeadEntries()[0].id;
	}

	/// <summary>A new body of this head's gender; RigHead puts the head on it.</summary>
	public Body CreateBody()
	{
		return Body.Create(male);
	}

	/// <summary>A head with nothing to unlock it is free; the others are kept in PlayerPrefs under their id once unlocked.</summary>
	public bool IsUnlocked()
	{
		return unlockDefinitions.Length == 0 || PlayerPrefs.GetInt(id, 0) == 1;
	}

	public void ShowShootingHead()
	{
		normalHead.SetActive(false);
		shootingHead.SetActive(true);
	}

	public void ShowNormalHead()
	{
		shootingHead.SetActive(false);
		normalHead.SetActive(true);
	}

	private void Start()
	{
		if (!skipNormalStart)
		{
			ShowNormalHead();
		}
	}
}
