// Stand-in for UnityEngine.Input: no device here; a host queues released keys (StandIn.Engine.KeyUp)
// and holds sticks and buttons (StandIn.Engine.Axis).
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKeyUp(KeyCode key) { return Engine.keysUp.Contains(key); }

        public static float GetAxis(string axisName) { return Engine.axes.TryGetValue(axisName, out float v) ? v : 0f; }

        public static bool GetButton(string buttonName) { return GetAxis(buttonName) != 0f; }
    }

    public enum KeyCode { Escape = 27 }
}
