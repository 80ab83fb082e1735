using System.Collections.Generic;
using UnityEngine;

public static class Util
{
	private static readonly Dictionary<float, WaitForSeconds> waits = new Dictionary<float, WaitForSeconds>();

	public static void SetLayerRecursively(GameObject go, int layer)
	{
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = layer;
		}
	}

	/// <summary>One of the choices, each as likely as its weight.</summary>
	public static T WeightedChoice<T>(float[] weights, params T[] choices)
	{
		float total = 0f;
		for (int i = 0; i < choices.Length; i++)
		{
			total += weights[i];
		}
		float roll = Random.Range(0f, total);
		for (int i = 0; i < choices.Length - 1; i++)
		{
			roll -= weights[i];
			if (roll < 0f)
			{
				return choices[i];
			}
		}
		return choices[choices.Length - 1];
	}

	/// <summary>A wait rounded to a multiple of step, shared by every caller that waits as long.</summary>
	public static WaitForSeconds WaitForSeconds(float seconds, float step = 0.1f)
	{
		float rounded = Mathf.Round(seconds / step) * step;
		WaitForSeconds wait;
		if (!waits.TryGetValue(rounded, out wait))
		{
			wait = new WaitForSeconds(rounded);
			waits[rounded] = wait;
		}
		return wait;
	}

	/// <summary>Gives the meshes such bounds that an AR camera, whose world is moved and scaled, never culls them.</summary>
	public static void MaximizeBoundsForAR(GameObject go)
	{
		foreach (MeshFilter filter in go.GetComponentsInChildren<MeshFilter>(true))
		{
			if (filter.sharedMesh != null)
			{
				filter.sharedMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 100000f);
			}
		}
	}

	/// <summary>1st, 2nd, 3rd, 4th ... 11th, 12th, 13th ... 21st.</summary>
	public static string OrdinalSuffix(int n)
	{
		int tens = n % 100;
		int ones = n % 10;
		string suffix = "th";
		if (tens < 11 || tens > 13)
		{
			suffix = ones == 1 ? "st" : ones == 2 ? "nd" : ones == 3 ? "rd" : "th";
		}
		return n + suffix;
	}

	/// <summary>The first descendant of that name, searched level by level.</summary>
	public static Transform FindDeepChild(this Transform parent, string name)
	{
		Queue<Transform> queue = new Queue<Transform>();
		queue.Enqueue(parent);
		while (queue.Count > 0)
		{
			foreach (Transform child in queue.Dequeue())
			{
				if (child.name == name)
				{
					return child;
				}
				queue.Enqueue(child);
			}
		}
		return null;
	}
}
