// Stand-in for UnityEngine.LayerMask: the project's named layers and masks built from them.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        /// <summary>The layers of the project's settings, by index.</summary>
        internal static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Players", "Obstacles", "Pickups", "RoofTrigger", "UI_World", "VisVolume", "HighScoreSnapshot",
        };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
    }
}
