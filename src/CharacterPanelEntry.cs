/*
 * Shows one head choice in the character panel: it builds a posed, still body model for the head,
 * marks the entry as locked or unlocked, and highlights it if it is the current selection.
 * Pressing an unlocked entry stores its id under "selectedHead", refreshes the menu, hides the
 * panel and selects this entry. Pressing a locked entry plays an error sound and shows a hint.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class CharacterPanelEntry : MonoBehaviour
{
	[SerializeField]
	private Transform bodyModelParent;

	[SerializeField]
	private GameObject lockObject;

	[SerializeField]
	private Text lockText;

	[SerializeField]
	private CharacterPanel characterPanel;

	[SerializeField]
	private GameObject selectedImage;

	[SerializeField]
	private RectTransform scrollRect;

	[SerializeField]
	private GameObject contents;

	[SerializeField]
	private Image mainImage;

	private bool locked;

	private int index;

	private string id = string.Empty;

	public void Populate(string headId, int index)
	{
		this.index = index;
		Head head = Head.Create(headId);
		if (head == null)
		{
			// An entry whose head or body cannot be created removes itself, though the panel still
			// counts it in totalIndices.
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		Body body = head.CreateBody();
		if (body == null)
		{
			UnityEngine.Object.Destroy(head.gameObject);
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		body.RigHead(head);
		body.transform.SetParent(this.bodyModelParent);
		body.transform.localPosition = Vector3.zero;
		body.transform.localRotation = Quaternion.Euler(0f, -15f, 0f);
		body.transform.localScale = Vector3.one;
		// Covers every mesh under the entry, the new body included.
		foreach (MeshRenderer meshRenderer in base.GetComponentsInChildren<MeshRenderer>())
		{
			meshRenderer.receiveShadows = false;
			meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
		}
		Util.SetLayerRecursively(body.gameObject, LayerMask.NameToLayer("UI"));
		foreach (Animator animator in body.GetComponentsInChildren<Animator>())
		{
			// Disabling the animators keeps the model in its current pose.
			animator.enabled = false;
		}
		if (head.IsUnlocked())
		{
			this.lockObject.SetActive(false);
			this.locked = false;
		}
		else
		{
			this.lockObject.SetActive(true);
			this.locked = true;
		}
		this.id = headId;
		if (string.Equals(Head.SelectedHeadId(), headId))
		{
			this.Select();
			// The shooting head is applied now and again one frame later through the switchHead
			// coroutine.
			base.StartCoroutine(this.switchHead(true));
		}
		else
		{
			this.Deselect();
		}
	}

	public void OnButtonPressed()
	{
		if (!this.locked && !string.IsNullOrEmpty(this.id))
		{
			// Only an unlocked entry with a set id reaches this branch, so a locked head is never
			// stored.
			PlayerPrefs.SetString("selectedHead", this.id);
			SoldierStand.Instance().Repopulate();
			SoundManager.PlaySound2D(GameSound.Menu_Switch, 1f);
			this.characterPanel.gameObject.SetActive(false);
			CurrencyUI.Instance().transform.GetChild(0).gameObject.SetActive(true);
			MenuCharacter.Instance().CheckDoTutorial();
			foreach (CharacterPanelEntry characterPanelEntry in this.characterPanel.GetComponentsInChildren<CharacterPanelEntry>())
			{
				characterPanelEntry.Deselect();
			}
			this.Select();
		}
		else
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1f);
			InfoAnimController.Instance().ShowInfo("Open Costume Boxes to unlock");
		}
	}

	public void Select()
	{
		this.selectedImage.SetActive(true);
		this.SwitchHead(true);
		// Also scrolls the panel so this entry's index is in view.
		this.characterPanel.ScrollToIndex(this.index);
	}

	public void Deselect()
	{
		this.selectedImage.SetActive(false);
		this.SwitchHead(false);
	}

	private void SwitchHead(bool shooting)
	{
		// Acts on the first Head found under the entry; if there is none, nothing changes.
		Head head = base.GetComponentInChildren<Head>();
		if (head != null)
		{
			if (shooting)
			{
				head.ShowShootingHead();
			}
			else
			{
				head.ShowNormalHead();
			}
		}
	}

	private IEnumerator switchHead(bool shooting)
	{
		// Waits one frame before looking up the head again.
		yield return null;
		Head head = base.GetComponentInChildren<Head>();
		if (head != null)
		{
			if (shooting)
			{
				head.ShowShootingHead();
			}
			else
			{
				head.ShowNormalHead();
			}
		}
		yield break;
	}
}
