/*
 * Sends Unity Analytics custom events that carry a shared base entry with the game version. The
 * base entry is built on first use and cached in a static dictionary.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;


public class AnalyticsManager : MonoBehaviour
{
    static Dictionary<string, object> _baseData;


    public static void CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
    {
        if (eventData == null)
        {
            // With no data given, the cached base dictionary itself is sent.
            eventData = BaseData();
        }
        else
        {
            foreach (var item in BaseData())
            {
                // The base entries are added into the caller's dictionary. Add throws if that
                // dictionary already has a "gameVersion" key.
                eventData.Add(item);
            }
        }
        Analytics.CustomEvent(customEventName, eventData);
    }

    public static void StandardEvent()
    {
    }

    static Dictionary<string, object> BaseData()
    {
        if (_baseData == null)
        {
            _baseData = new Dictionary<string, object>()
            {
                { "gameVersion", NetworkManagerWiz.Instance().GameVersion() }
            };
        }
        return _baseData;
    }
}
