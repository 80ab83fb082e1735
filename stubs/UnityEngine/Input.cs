// Stand-in for UnityEngine.Input: no device here; a host queues released keys (StandIn.Engine.KeyUp).
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKeyUp(KeyCode key) { return Engine.keysUp.Contains(key); }
    }

    public enum KeyCode { Escape = 27 }
}
