/*
 * Generic base that finds and caches one static instance per type T and can keep its object across
 * scene loads.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	[SerializeField]
	private bool dontDestroyOnLoad;
	private static T _instance;
	public static T Instance
	{
		get
		{
			// The search runs again whenever the cached reference compares null, which includes a
			// destroyed object under Unity's null check.
			if(_instance == null)
				_instance = Object.FindObjectOfType<T>();
			return _instance;
		}
	}

	protected virtual void Awake()
	{
		if(dontDestroyOnLoad)
			DontDestroyOnLoad(gameObject);
	}
}
