// Stand-in for Unity Ads (UnityEngine.Advertisements), an ad service: Initialize is done on a later
// frame, and every placement is ready from then on; Show shows nothing, is logged, and reports on a
// later frame that the ad was watched to its end.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static Advertisement() { Engine.Hook(Engine.Phase.Reset, () => isInitialized = false); }

        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            Debug.Log("Advertisement: initializing " + gameId + (testMode ? " (test mode)" : ""));
            Later.Do(() => isInitialized = true);
        }

        public static bool IsReady(string placementId) { return isInitialized; }

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Advertisement: showing " + placementId);
            Later.Do(() => options?.resultCallback?.Invoke(isInitialized ? ShowResult.Finished : ShowResult.Failed));
        }
    }
}
