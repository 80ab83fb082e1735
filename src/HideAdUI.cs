/*
 * On enable, it turns its object off when noAds is 1 or the server settings disable popup ads.
 */
using UnityEngine;

public class HideAdUI : MonoBehaviour {

	void OnEnable () 
	{
		if (AdController.noAds == 1 || !ServerSideSettings.CurrentSettings ().UsePopupAds ()) 
		{
			gameObject.SetActive (false);
		}
	}
}
