/*
 * Shows a cross-promotion button from the second session on, unless the noAds preference is 1.
 * Present counts sessions in PlayerPrefs, hides the renderers and starts two coroutines. FetchInfo
 * downloads an icon and then a platform-specific destination link, and DestroyIfIncomplete removes
 * the button if the icon hasn't arrived within two seconds. The link and a pressed flag are stored
 * in PlayerPrefs, so a link that was already pressed stays hidden until the fetched link changes.
 * OnClick opens the link, marks it pressed and removes the button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;

public class PromoButton : MonoBehaviour {
	public GameObject objectToTexture = null;
	public GameObject widget;
	public string textureQueryUrl = "https://www.promo-host.example/crossPromo/icon_GAMENAME.png";
	public string destinationQueryUrl_and = "https://www.promo-host.example/crossPromo/url_GAMENAME_and.txt";
	public string destinationQueryUrl_ios = "https://www.promo-host.example/crossPromo/url_GAMENAME_ios.txt";
	/// <summary>
	/// Stays empty until the link text arrives; OnClick does nothing while it is empty.
	/// </summary>
	private string destinationUrl = string.Empty;

	/// <summary>
	/// True from Present until the icon texture is applied.
	/// </summary>
	private bool incomplete;

	public void Present() {
		if (!PlayerPrefs.HasKey("numSessions"))
			PlayerPrefs.SetInt("numSessions", 1);
		else
			PlayerPrefs.SetInt("numSessions", PlayerPrefs.GetInt("numSessions") + 1);

		if (!PlayerPrefs.HasKey("promoLink")) {
			PlayerPrefs.SetString("promoLink", string.Empty);
		}
		if (!PlayerPrefs.HasKey("promoPressed")) {
			PlayerPrefs.SetInt("promoPressed", 0);
		}
		// The first session, with a count of 1, gets no button. DontDestroyOnLoad keeps the button
		// across scene loads while its downloads finish.
		if (objectToTexture == null || PlayerPrefs.GetInt("numSessions") <= 1 || PlayerPrefs.GetInt("noAds", 0) == 1) {
			Destroy(gameObject);
			return;
		} else {
			DontDestroyOnLoad(gameObject);
		}

		foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) {
			renderer.enabled = false;
		}

		incomplete = true;
		StartCoroutine(FetchInfo());
		StartCoroutine(DestroyIfIncomplete(2));
	}

	private IEnumerator DestroyIfIncomplete(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		// Only the icon download clears this flag, so the link request may take longer than the
		// two seconds.
		if (incomplete) {
			Destroy(gameObject);
		}
		yield break;
	}

	private IEnumerator FetchInfo() {
		string destUrl = Application.platform == RuntimePlatform.IPhonePlayer ? destinationQueryUrl_ios : destinationQueryUrl_and;
		WWW wwwTexture = new WWW(textureQueryUrl);
		// The link is requested only after the icon arrives; the second callback passed to
		// Util.WWWTimeout destroys the button.
		yield return Util.WWWTimeout(wwwTexture, () => {
			Texture2D texture = wwwTexture.texture;
			if (texture != null) {
				objectToTexture.GetComponent<Renderer>().material.mainTexture = texture;

				incomplete = false;

				WWW wwwDestination = new WWW(destUrl);
				StartCoroutine(Util.WWWTimeout(wwwDestination, () => {
					// Empty link text leaves the button hidden, and DestroyIfIncomplete won't
					// remove it because the icon already cleared incomplete.
					if (wwwDestination.text != string.Empty) {
						destinationUrl = wwwDestination.text;
						// A new link resets the pressed flag, so a changed promo shows again.
						if (PlayerPrefs.GetString("promoLink") != destinationUrl) {
							PlayerPrefs.SetString("promoLink", destinationUrl);
							PlayerPrefs.SetInt("promoPressed", 0);
						} else {
							if (PlayerPrefs.GetInt("promoPressed") == 1) {
								if (gameObject != null) {
									Destroy(gameObject);
								}
								return;
							}
						}
				
						foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) {
							renderer.enabled = true;
						}

						widget.SetActive(true);
						GetComponent<Animation>().Play();
					}
				}, () => {
					if (gameObject != null) {
						Destroy(gameObject);
					}
				}));
			} 
		}, () => {
			if (gameObject != null) {
				Destroy(gameObject);
			}
		});
	}

	public void OnClick() {
		if (destinationUrl == string.Empty)
			return;
			
		Application.OpenURL(destinationUrl);
		PlayerPrefs.SetInt("promoPressed", 1);
		Destroy(gameObject);
	}

	public void OnKill() {
		Destroy(gameObject);
	}

	private void OnEnable() {
		// The widget stays hidden whenever this is enabled or disabled; FetchInfo shows it once a
		// link is fetched.
		widget.SetActive(false);
	}

	private void OnDisable() {
		widget.SetActive(false);
	}


	[Serializable]
	public class Promo {
		public PromoSpecification[] promoSpecifications;
	}

	[Serializable]
	public class PromoSpecification {
		public int appId;
		public int platformId;
		public PromoItem[] promoItems;

		[Serializable]
		public class PromoItem {
			public string productPageUrl;
			public string productThumbnailUrl;
		}
	}
}
