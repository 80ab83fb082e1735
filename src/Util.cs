using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Small helpers shared by the game's classes: waits, layers, bounds, ordinals and child search.
/// </summary>
public static class Util
{
    private static readonly Dictionary<float, WaitForSeconds> waits = new Dictionary<float, WaitForSeconds>();

    /// <summary>
    /// A shared wait; the time is rounded to a multiple of step, so that few waits are ever made.
    /// </summary>
    public static WaitForSeconds WaitForSeconds(float seconds, float step = 0f)
    {
        if (step > 0f)
            seconds = Mathf.Round(seconds / step) * step;
        WaitForSeconds wait;
        if (!waits.TryGetValue(seconds, out wait))
            waits[seconds] = wait = new WaitForSeconds(seconds);
        return wait;
    }

    public static void SetLayerRecursively(GameObject go, int layer)
    {
        foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            t.gameObject.layer = layer;
    }

    /// <summary>
    /// Gives the meshes such bounds that an AR camera, whose world is moved and scaled, never culls them.
    /// </summary>
    public static void MaximizeBoundsForAR(GameObject go)
    {
        foreach (MeshFilter filter in go.GetComponentsInChildren<MeshFilter>(true))
        {
            if (filter.sharedMesh != null)
                filter.sharedMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 100000f);
        }
    }

    /// <summary>
    /// 1st, 2nd, 3rd, 4th ... 11th, 12th, 13th ... 21st.
    /// </summary>
    public static string OrdinalSuffix(int n)
    {
        int tens = n % 100;
        int ones = n % 10;
        if (tens >= 11 && tens <= 13)
            return n + "th";
        return n + (ones == 1 ? "st" : ones == 2 ? "nd" : ones == 3 ? "rd" : "th");
    }

    /// <summary>
    /// The first descendant of that name, searched level by level.
    /// </summary>
    public static Transform FindDeepChild(this Transform parent, string name)
    {
        Queue<Transform> queue = new Queue<Transform>();
        queue.Enqueue(parent);
        while (queue.Count > 0)
        {
            foreach (Transform child in queue.Dequeue())
            {
                if (child.name == name)
                    return child;
                queue.Enqueue(child);
            }
        }
        return null;
    }
}
