// Stand-in for UnityEngine.Time: simulated time, advanced by the frame loop (StandIn/Engine.cs) by a
// fixed step each frame, so nothing sleeps.
namespace UnityEngine
{
    public static class Time
    {
        internal static float now, unscaledNow, delta, unscaledDelta;
        internal static int frames;

        public static float time { get { return now; } }
        public static float unscaledTime { get { return unscaledNow; } }
        public static float realtimeSinceStartup { get { return unscaledNow; } }
        public static float deltaTime { get { return delta; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float smoothDeltaTime { get { return delta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get { return frames; } }
    }
}
