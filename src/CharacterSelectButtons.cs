/*
 * Sets up the unlock buttons for the character shown in a wheel and carries out the unlock action
 * when one is pressed. UpdateButtonUI resets every button, then shows either the battle button for
 * an unlocked character or up to two slot buttons built from the first two unlock definitions.
 * ButtonPressed takes an index into the unlock definitions, matching the slot numbering of
 * UpdateButtonUI, and stores that definition. WatchedRewardedAd later reads it to decide a video
 * unlock. Gem and video unlocks call back into UpdateButtonUI to redraw.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectButtons : MonoBehaviour
{
	[SerializeField]
	private GameObject[] buttons;

	[SerializeField]
	private Image[] buttonImages;

	[SerializeField]
	private Sprite moneySprite;

	[SerializeField]
	private Sprite gemSprite;

	[SerializeField]
	private Text[] buttonTexts;

	[SerializeField]
	private GameObject[] gemImages;

	[SerializeField]
	private GameObject[] vidImages;

	[SerializeField]
	private GameObject battleButton;

	[SerializeField]
	private GameObject diamondButton;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private GameObject instaSubWindow;

	[SerializeField]
	private GameObject sharesWindow;

	[SerializeField]
	private GameObject diamondMemWindow;

	private CharacterWheel.CharacterEntry curCharacterEntry;

	/// <summary>
	/// Definition picked by the last ButtonPressed call; it is null until then.
	/// </summary>
	private Head.UnlockDefinition def;

	public void UpdateButtonUI(CharacterWheel.CharacterEntry characterEntry)
	{
		// A null argument reuses the stored entry, so the first call needs a non-null one.
		if (characterEntry != null)
		{
			this.curCharacterEntry = characterEntry;
		}
		this.battleButton.SetActive(false);
		this.buttons[0].SetActive(false);
		this.buttons[1].SetActive(false);
		this.gemImages[0].SetActive(false);
		this.gemImages[1].SetActive(false);
		this.vidImages[0].SetActive(false);
		this.vidImages[1].SetActive(false);
		this.diamondButton.SetActive(false);
		// The name is padded with four spaces on each side.
		this.nameText.text = string.Format("    {0}    ", this.curCharacterEntry.head.charName);
		if (this.curCharacterEntry.IsUnlocked())
		{
			this.battleButton.SetActive(true);
		}
		else
		{
			int slot = 0;
			Head.UnlockDefinition[] unlockDefinitions = this.curCharacterEntry.GetUnlockDefinitions();
			// slot rises for every definition, so slot i shows definition i, which is what lets
			// ButtonPressed index the definitions by slot.
			for (int i = 0; i < unlockDefinitions.Length; i++)
			{
				Head.UnlockDefinition unlockDefinition = unlockDefinitions[i];
				if (slot > 1)
				{
					break;
				}
				this.buttons[slot].SetActive(true);
				switch (unlockDefinition.unlockType)
				{
				case Head.UnlockType.IAP_SINGLE:
					this.buttonImages[slot].sprite = this.moneySprite;
					this.buttonTexts[slot].text = Purchaser.Instance().GetPrice(unlockDefinition.identifier);
					break;
				case Head.UnlockType.VIP:
					// A VIP definition still uses up a slot but shows the diamond button instead
					// of its own.
					this.diamondButton.SetActive(true);
					this.buttons[slot].SetActive(false);
					break;
				case Head.UnlockType.GEMS:
					this.buttonImages[slot].sprite = this.gemSprite;
					this.buttonTexts[slot].text = unlockDefinition.count.ToString();
					this.gemImages[slot].SetActive(true);
					break;
				case Head.UnlockType.VIDEOS_WATCHED:
					// The watched-video count is a single PlayerPrefs value; once it reaches the
					// definition's count the character unlocks here, for example 3 watched against
					// a count of 3.
					if (PlayerPrefs.GetInt("vidUnlock", 0) >= unlockDefinition.count)
					{
						this.curCharacterEntry.TryUnlockByCount(Head.UnlockType.VIDEOS_WATCHED, unlockDefinition.count);
						this.curCharacterEntry.Focus(false);
						this.battleButton.SetActive(true);
					}
					else
					{
						this.buttonImages[slot].sprite = this.gemSprite;
						// Shows progress as watched over needed, such as 1/3.
						this.buttonTexts[slot].text = PlayerPrefs.GetInt("vidUnlock", 0).ToString() + "/" + unlockDefinition.count.ToString();
						this.vidImages[slot].SetActive(true);
					}
					break;
				case Head.UnlockType.SHARES:
				case Head.UnlockType.FOLLOW_INSTA:
				case Head.UnlockType.FOLLOW_FACEBOOK:
				case Head.UnlockType.SUBSCRIBE_YOUTUBE:
					this.buttonImages[slot].sprite = this.moneySprite;
					this.buttonTexts[slot].text = Localizer.String("gr_11", true, new string[0]);
					// Share and follow slots are hidden when the server settings disallow sharing.
					if (!ServerSideSettings.CurrentSettings().AllowSharing())
					{
						this.buttons[slot].SetActive(false);
					}
					break;
				case Head.UnlockType.IAP_PACK:
					this.buttonImages[slot].sprite = this.moneySprite;
					this.buttonTexts[slot].text = Localizer.String("gr_4", true, new string[0]);
					break;
				}
				slot++;
			}
			// Runs after the loop and hides every slot whose definition is video-based, including
			// one just filled above.
			this.NoVideos();
		}
	}

	public void ButtonPressed(int indx)
	{
		this.def = this.curCharacterEntry.GetUnlockDefinitions()[indx];
		// FOLLOW_FACEBOOK and SUBSCRIBE_YOUTUBE have no case here, so pressing them does nothing.
		switch (this.def.unlockType)
		{
		case Head.UnlockType.IAP_SINGLE:
			Purchaser.Instance().BuyProductID(this.def.identifier);
			break;
		case Head.UnlockType.VIP:
			this.diamondMemWindow.SetActive(true);
			break;
		case Head.UnlockType.GEMS:
			// Gems are spent by passing a negative amount to GetGems, then the unlock is saved and
			// the buttons are redrawn; with too few gems the coin store opens instead.
			if (GameController.numGems >= this.def.count)
			{
				GameController.GetGems(-this.def.count);
				this.curCharacterEntry.TryUnlockByCount(this.def.unlockType, this.def.count);
				this.curCharacterEntry.Focus(false);
				this.UpdateButtonUI(this.curCharacterEntry);
				CurrencyUI.Instance().UpdateUI();
				GameController.Save();
				SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
			}
			else
			{
				Purchaser.Instance().ShowCoins();
			}
			break;
		case Head.UnlockType.VIDEOS_WATCHED:
			if (AdController.Instance().IsRewardedVideoAvailable())
			{
				AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.CHAR_UNLOCK);
			}
			else
			{
				InfoAnimController.Instance().ShowLocalizedInfo("gr_334");
			}
			break;
		case Head.UnlockType.IAP_PACK:
			Purchaser.Instance().ShowCoins();
			break;
		case Head.UnlockType.FOLLOW_INSTA:
			this.instaSubWindow.SetActive(true);
			break;
		case Head.UnlockType.SHARES:
			this.sharesWindow.SetActive(ServerSideSettings.CurrentSettings().AllowSharing());
			break;
		}
	}

	public void WatchedRewardedAd()
	{
		// Each call adds one to the shared watched-video count before checking it.
		PlayerPrefs.SetInt("vidUnlock", PlayerPrefs.GetInt("vidUnlock", 0) + 1);
		// def is the definition from the last ButtonPressed call; with none pressed yet,
		// UpdateButtonUI below unlocks by the count.
		if (this.def != null && PlayerPrefs.GetInt("vidUnlock", 0) >= this.def.count)
		{
			this.curCharacterEntry.TryUnlockByCount(Head.UnlockType.VIDEOS_WATCHED, this.def.count);
			this.curCharacterEntry.Focus(false);
		}
		GameController.Save();
		SoundManager.PlaySound2D(GameSound.Menu_unlock, 1f);
		this.UpdateButtonUI(this.curCharacterEntry);
	}

	public void NoVideos()
	{
		Head.UnlockDefinition[] unlockDefinitions = this.curCharacterEntry.GetUnlockDefinitions();
		int slot = 0;
		// Only the first two definitions map to slots; the loop stops once slot passes 1.
		for (int i = 0; i < unlockDefinitions.Length; i++)
		{
			Head.UnlockDefinition unlockDefinition = unlockDefinitions[i];
			if (slot <= 1)
			{
				if (unlockDefinition.unlockType == Head.UnlockType.VIDEOS_WATCHED)
				{
					this.buttons[slot].SetActive(false);
				}
				slot++;
				continue;
			}
			break;
		}
	}
}
