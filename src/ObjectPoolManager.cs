using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses objects instead of making and destroying them: CreatePooled hands out a free copy of the
/// prefab (a new one if none is free), DestroyPooled takes it back, inactive. An object the pool did
/// not make is destroyed instead.
/// </summary>
public static class ObjectPoolManager
{
	private static readonly Dictionary<GameObject, Stack<GameObject>> free = new Dictionary<GameObject, Stack<GameObject>>();

	/// <summary>Marks a copy the pool made, and the prefab it was made from.</summary>
	private class Pooled : MonoBehaviour
	{
		internal GameObject prefab;
		internal bool inPool;
	}

	public static GameObject CreatePooled(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		Stack<GameObject> stack;
		if (free.TryGetValue(prefab, out stack))
		{
			while (stack.Count > 0)
			{
				GameObject go = stack.Pop();
				if (go != null)
				{
					go.GetComponent<Pooled>().inPool = false;
					go.transform.position = position;
					go.transform.rotation = rotation;
					go.transform.localScale = prefab.transform.localScale;
					go.SetActive(true);
					return go;
				}
			}
		}
		GameObject copy = Object.Instantiate(prefab, position, rotation);
		copy.AddComponent<Pooled>().prefab = prefab;
		return copy;
	}

	public static void DestroyPooled(GameObject go)
	{
		DestroyPooled(go, 0f);
	}

	/// <summary>Takes the object back after the delay, unless it is put away before.</summary>
	public static void DestroyPooled(GameObject go, float delay)
	{
		Pooled pooled = go.GetComponent<Pooled>();
		if (pooled == null || pooled.prefab == null)
		{
			Object.Destroy(go, delay);
		}
		else if (delay > 0f && go.activeInHierarchy)
		{
			pooled.StartCoroutine(PutAwayLater(pooled, delay));
		}
		else
		{
			PutAway(pooled);
		}
	}

	private static IEnumerator PutAwayLater(Pooled pooled, float delay)
	{
		yield return new WaitForSeconds(delay);
		PutAway(pooled);
	}

	private static void PutAway(Pooled pooled)
	{
		if (pooled.inPool)
		{
			return;
		}
		pooled.inPool = true;
		pooled.gameObject.SetActive(false);
		pooled.transform.SetParent(null, false);
		Stack<GameObject> stack;
		if (!free.TryGetValue(pooled.prefab, out stack))
		{
			free[pooled.prefab] = stack = new Stack<GameObject>();
		}
		stack.Push(pooled.gameObject);
	}
}
