/*
 * When enabled while server settings forbid team modes, clicks its own Button, which runs its
 * listeners.
 */
using UnityEngine;

public class SolosButton : MonoBehaviour 
{
	void OnEnable()
	{
		if(!ServerSideSettings.CurrentSettings().allowTeamBasedModes)
		{
			GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		}
	}
}
