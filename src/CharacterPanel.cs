/*
 * Builds a scrolling list with one entry per head prefab, spread over several frames behind a
 * loading cover, and then scrolls to the selected head. Enabling a panel that is not yet populated
 * starts a Job around the Populate coroutine. Disabling the panel calls Depopulate, which kills
 * that job, destroys the built entries and clears the populated flag, so the next enable rebuilds
 * the list. ScrollToIndex relies on the entry count that Populate stores in totalIndices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanel : MonoBehaviour
{
	[SerializeField]
	private Transform entryParent;

	[SerializeField]
	private CharacterPanelEntry entryProto;

	[SerializeField]
	private Button dismissButton;

	[SerializeField]
	private ScrollRect scrollRect;

	[SerializeField]
	private Image loadingBar;

	[SerializeField]
	private GameObject loadingCover;

	private bool populated;

	private int totalIndices;

	private Job populateJob;

	private void Awake()
	{
		entryProto.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		if (!this.populated)
		{
			if (this.populateJob != null)
			{
				this.populateJob.Kill();
			}
			// An earlier job is killed first so an older build does not keep adding entries
			// alongside the new one.
			this.populateJob = new Job(this.Populate(), true);
		}
	}

	private void OnDisable()
	{
		this.Depopulate();
	}

	private IEnumerator Populate()
	{
		this.loadingCover.SetActive(true);
		this.loadingBar.fillAmount = 0f;
		this.dismissButton.enabled = false;
		PrefabFactory.PrefabEntry[] allHeadEntries = PrefabFactory.Instance.headEntries;
		int scrollToIndex = 0;
		this.totalIndices = allHeadEntries.Length;
		for (int i = 0; i < allHeadEntries.Length; i++)
		{
			CharacterPanelEntry entry = UnityEngine.Object.Instantiate<CharacterPanelEntry>(this.entryProto, this.entryParent);
			entry.gameObject.SetActive(true);
			entry.Populate(allHeadEntries[i].id, i);
			if (string.Equals(Head.SelectedHeadId(), allHeadEntries[i].id))
			{
				scrollToIndex = i;
			}
			// Progress runs from 0 to 1 across the entries; with 5 entries, i = 2 gives 2 / 4 =
			// 0.5.
			this.loadingBar.fillAmount = i / (allHeadEntries.Length - 1f);
			// Yields after every even index, so about two entries are built per frame.
			if (i % 2 == 0)
			{
				yield return null;
			}
		}
		yield return null;
		this.ScrollToIndex(scrollToIndex);
		yield return null;
		this.loadingCover.SetActive(false);
		this.dismissButton.enabled = true;
		this.populated = true;
		yield break;
	}

	public void ScrollToIndex(int index)
	{
		if (index <= 1)
		{
			this.scrollRect.horizontalNormalizedPosition = 0f;
		}
		else if (index >= this.totalIndices - 2)
		{
			this.scrollRect.horizontalNormalizedPosition = 1f;
		}
		else
		{
			// Indices 2 through totalIndices - 3 are spread evenly between the two ends; with 10
			// entries, index 5 gives InverseLerp(2, 7, 5) = 0.6.
			this.scrollRect.horizontalNormalizedPosition = Mathf.Lerp(0f, 1f, Mathf.InverseLerp(2f, this.totalIndices - 3, index));
		}
		this.scrollRect.velocity = Vector2.zero;
	}

	public void Depopulate()
	{
		// A build started since the last clear, finished or not, is stopped and its entries removed.
		if (this.populateJob != null)
		{
			if (this.populateJob != null)
			{
				this.populateJob.Kill();
			}
			this.populateJob = null;
			foreach (Transform child in this.entryParent)
			{
				// The hidden prototype sits under the same parent and is kept for the next build.
				if (child != this.entryProto.transform && child != this.entryParent)
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
			this.populated = false;
		}
	}

	public float HorizontalNormalizedPosition()
	{
		return this.scrollRect.horizontalNormalizedPosition;
	}
}
