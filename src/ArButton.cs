/*
 * Hides its GameObject as soon as it wakes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArButton : MonoBehaviour
{

	void Awake()
	{
		gameObject.SetActive(false);
	}
}
