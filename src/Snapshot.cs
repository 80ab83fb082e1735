/*
 * Base class that records this object's direct children once and switches them all on or off
 * together.
 */
using UnityEngine;
using System.Collections.Generic;

public class Snapshot : MonoBehaviour 
{
	private List<Transform> contents = new List<Transform>();

	/// <summary>
	/// Must run before HideContents and ShowContents, which act only on this list, so children
	/// added later are not toggled. Every child light is also forced on.
	/// </summary>
	protected void CollectContents()
	{
		foreach(Transform t in transform)
		{
			if(t != transform)
				contents.Add(t);
		}

		foreach(Light l in GetComponentsInChildren<Light>(true))
		{
			l.gameObject.SetActive(true);
			l.enabled = true;
		}
	}

	protected void HideContents()
	{
		foreach(Transform t in contents)
			t.gameObject.SetActive(false);
	}

	protected void ShowContents()
	{
		foreach(Transform t in contents)
			t.gameObject.SetActive(true);
	}
}
