using System;
using UnityEngine;

/// <summary>
/// The ground's surface types, for the footstep sounds: areas of the map with their surface, the
/// default surface elsewhere.
/// </summary>
public class FootstepController : MonoBehaviour
{
    [Serializable]
    public class Surface
    {
        public Bounds area;
        public int type;
    }

    [SerializeField] private Surface[] surfaces = new Surface[0];
    [SerializeField] private int defaultSurface;

    public static FootstepController Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>The surface of the first area under the position (its height aside).</summary>
    public int GetSurfaceType(Vector3 position)
    {
        foreach (Surface surface in surfaces)
        {
            position.y = surface.area.center.y;
            if (surface.area.Contains(position))
                return surface.type;
        }
        return defaultSurface;
    }
}
