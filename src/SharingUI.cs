/*
 * Turns its own GameObject off whenever it is enabled while server settings disallow sharing.
 */
using UnityEngine;

public class SharingUI : MonoBehaviour
{
	void OnEnable()
	{
		if(!ServerSideSettings.CurrentSettings().AllowSharing())
		{
			gameObject.SetActive(false);
		}
	}
}
