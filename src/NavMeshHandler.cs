using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// NavMesh queries for a navigation group (a human, or a dinosaur of some size).
/// </summary>
public static class NavMeshHandler
{
    public static bool SamplePosition(Vector3 position, out NavMeshHit hit, float maxDistance, E_NAV_GROUP group)
    {
        return NavMesh.SamplePosition(position, out hit, maxDistance, AreaMask(group));
    }

    public static int AreaMask(E_NAV_GROUP group)
    {
        // TODO [11] the areas of each group
        return NavMesh.AllAreas;
    }
}
