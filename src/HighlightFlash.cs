/*
 * Each enable shows the object for waitTime seconds and then hides it, while Start hides it once
 * at startup.
 */
using UnityEngine;
using System.Collections;

public class HighlightFlash : MonoBehaviour {

	[SerializeField]
	private float waitTime = 0.5f;

	void Start()
	{
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		StartCoroutine(HoldOn());
	}

	private IEnumerator HoldOn()
	{
		
		yield return new WaitForSeconds(waitTime);

		gameObject.SetActive(false);        
	}

}
