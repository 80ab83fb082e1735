/*
 * Each time this object is enabled, shows the menu arena if one exists.
 */
using UnityEngine;

public class ShowMenuArena : MonoBehaviour
{
	void OnEnable()
	{
		if(MenuArena.Instance() != null)
			MenuArena.Instance().Show();
	}
}
