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

    // The NavMesh area only a human fits through (narrow gaps, doorways).
    private const int humanOnlyArea = 3;

    /// <summary>A human walks every area; a dinosaur every one but the human-only one.</summary>
    public static int AreaMask(E_NAV_GROUP group)
    {
        return group == E_NAV_GROUP.HUMAN ? NavMesh.AllAreas : NavMesh.AllAreas & ~(1 << humanOnlyArea);
    }
}
