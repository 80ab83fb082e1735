using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Small helpers shared by the game's classes: logging, random choice, waits and web requests.
/// </summary>
public static class Util
{
    private const float wwwTimeout = 10f;
    private const string shortIdChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private static readonly Dictionary<float, WaitForSeconds> waits = new Dictionary<float, WaitForSeconds>();

    public static void LogFormat(string format, params object[] args)
    {
        Debug.LogFormat(format, args);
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
}
