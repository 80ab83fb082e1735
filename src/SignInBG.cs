/*
 * Dismiss deactivates this object and does nothing else.
 */
using UnityEngine;

public class SignInBG : MonoBehaviour
{
	public void Dismiss()
	{
		gameObject.SetActive(false);
	}
}
