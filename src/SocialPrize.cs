/*
 * Opens social pages externally and grants a prize after the Instagram link is followed.
 * OpenInstagramForPrize sets gotPressed before leaving the app. When the app returns, whichever
 * arrives first of OnApplicationPause(false) and OnApplicationFocus(true) clears the flag and
 * unlocks the prize, so each press grants it once. Only the focus path also closes the Instagram
 * window.
 */
using UnityEngine;
using System.Collections;

public class SocialPrize : MonoBehaviour 
{
	[SerializeField]
	private string idFacebook = "100000000000000";
	[SerializeField]
	private string urlDiscord;
	[SerializeField]
	private string urlTwitter = "https://twitter.com/example_studio";
	[SerializeField]
	private string urlYoutube = "https://www.youtube.com/channel/example_studio";
	[SerializeField]
	private string urlReddit;
	[SerializeField]
	private string urlInstagram = "https://www.instagram.com/example_studio/";
	[SerializeField]
	private CharacterWheel characterWheel;
	[SerializeField]
	private GameObject instaWindow;

	/// <summary>
	/// Set only by OpenInstagramForPrize and cleared by the first resume callback that sees it.
	/// </summary>
	private bool gotPressed;
	private ClothingPanelEntry entry;

	public static SocialPrize socialPrize;

	private bool leftApp;

	private void Awake()
	{
		socialPrize = this;
	}

	public static SocialPrize Instance()
	{
		return socialPrize;
	}
	
	public void OpenInstagramForPrize()
	{
		gotPressed = true;
		Application.OpenURL(urlInstagram);
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		if(!pauseStatus)
		{
			if(gotPressed)
			{
				gotPressed = false;

				ConfirmationWindow.Instance().Open("Prize Unlocked!");
				characterWheel.ProcessInstaUnlock();

				GameController.Save();

				SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);

				leftApp = true;
			}
		}
	}

	private void OnApplicationFocus(bool focusStatus)
	{
		if(focusStatus)
		{
			if(gotPressed)
			{
				gotPressed = false;

				ConfirmationWindow.Instance().Open("Prize Unlocked!");
				characterWheel.ProcessInstaUnlock();

				GameController.Save();

				SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);

				instaWindow.SetActive(false);

				leftApp = true;
			}
		}
	}

	/// <summary>
	/// Opens the page after a short delay, with one coroutine per call; the address ends with
	/// idFacebook.
	/// </summary>
	IEnumerator OpenFacebookPage()
	{
		yield return new WaitForSeconds(0.01f);

		Application.OpenURL("https://www.facebook.com/"+idFacebook);
	}

	public void OpenFacebook()
	{
		StartCoroutine(OpenFacebookPage());
	}

	public void OpenTwitter()
	{
		Application.OpenURL(urlTwitter);
	}

	public void OpenYoutube()
	{
		Application.OpenURL(urlYoutube);
	}

	public void OpenDiscord()
	{
		Application.OpenURL(urlDiscord);
	}

	public void OpenReddit()
	{
		Application.OpenURL(urlReddit);
	}

	/// <summary>
	/// Unlike OpenInstagramForPrize, this does not set gotPressed, so returning to the app grants
	/// nothing.
	/// </summary>
	public void OpenInstagram()
	{
		Application.OpenURL(urlInstagram);
	}
}
