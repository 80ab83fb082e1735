using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Small helpers shared by the game's classes: logging, random choice, waits, web requests, layers,
/// bounds and ordinals.
/// </summary>
public static class Util
{
    private const float wwwTimeout = 10f;
    private const string shortIdChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private static readonly Dictionary<float, WaitForSeconds> waits = new Dictionary<float, WaitForSeconds>();

    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void LogFormat(string format, params object[] args)
    {
        Debug.LogFormat(format, args);
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
        Debug.LogErrorFormat(format, args);
    }

    /// <summary>
    /// How far a value easing toward a target still has to go: the gap, and what its velocity v (which
    /// dies away at the rate tau a second) would still carry it in tauCutoff seconds.
    /// </summary>
    public static float Travel(float now, float target, ref float v, float tau, float tauCutoff)
    {
        v *= Mathf.Clamp01(1f - tau * Time.deltaTime);
        return Mathf.Abs(target - now) + Mathf.Abs(v) * tauCutoff;
    }

    /// <summary>
    /// The next value of one easing toward a target: its velocity v closes the gap in sharpness
    /// seconds, at most maxSpeed a second, and never overshoots.
    /// </summary>
    public static float EaseToward(float now, float target, ref float v, float sharpness, float maxSpeed)
    {
        v = Mathf.Clamp((target - now) / Mathf.Max(sharpness, 0.0001f), -maxSpeed, maxSpeed);
        return Mathf.MoveTowards(now, target, Mathf.Abs(v) * Time.deltaTime);
    }

    /// <summary>
    /// The HTTP status code from the response's status line, e.g. 200 for "HTTP/1.1 200 OK"; 0 without one.
    /// </summary>
    public static int GetResponseCode(WWW www)
    {
        string status;
        int code;
        if (www.responseHeaders == null || !www.responseHeaders.TryGetValue("STATUS", out status))
            return 0;
        string[] parts = status.Split(' ');
        return parts.Length > 1 && int.TryParse(parts[1], out code) ? code : 0;
    }

    /// <summary>
    /// Picks one of the choices, each as likely as its weight.
    /// </summary>
    public static T WeightedChoice<T>(float[] weights, params T[] choices)
    {
        float total = 0f;
        for (int i = 0; i < choices.Length; i++)
            total += weights[i];
        float pick = UnityEngine.Random.value * total;
        for (int i = 0; i < choices.Length - 1; i++)
        {
            pick -= weights[i];
            if (pick < 0f)
                return choices[i];
        }
        return choices[choices.Length - 1];
    }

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

    /// <summary>
    /// Six letters and digits, without the ones that are easily mistaken for each other.
    /// </summary>
    public static string CreateShortId()
    {
        char[] id = new char[6];
        for (int i = 0; i < id.Length; i++)
            id[i] = shortIdChars[UnityEngine.Random.Range(0, shortIdChars.Length)];
        return new string(id);
    }

    /// <summary>
    /// Shuffles in place with UnityEngine.Random, so the same seed gives the same order.
    /// </summary>
    public static void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    /// <summary>
    /// Waits for the request; onSuccess if it finished without error, else onFail (also after the timeout).
    /// </summary>
    public static IEnumerator WWWTimeout(WWW www, Action onSuccess, Action onFail)
    {
        float timeout = Time.realtimeSinceStartup + wwwTimeout;
        while (!www.isDone && Time.realtimeSinceStartup < timeout)
            yield return null;

        if (www.isDone && string.IsNullOrEmpty(www.error))
            onSuccess();
        else
            onFail();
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
}
