/*
 * Keeps an ordered ring of waypoint transforms and answers three queries on it: the waypoint
 * closest to a point, and the next or previous waypoint around the ring. Each query skips any
 * waypoint that PlayAreaWall.IsInArea rejects for the given safeZoneOnly flag, and returns null
 * when no waypoint qualifies. When the object is selected in the editor, it draws each waypoint as
 * a sphere and the navmesh route between neighbouring waypoints, including the closing leg from
 * last back to first.
 */
using UnityEngine;
using UnityEngine.AI;

public class AIWanderLoop : MonoBehaviour
{
    [SerializeField]
    public Transform[] nodes;

    public Transform NearestNode(Vector3 toPoint, bool safeZoneOnly = false)
    {
        // Squared distances rank the same as true distances, so no square root is needed. Starting
        // at infinity lets the first in-area node win its comparison.
        float bestDist = Mathf.Infinity;
        float dist;
        Transform bestNode = null;
        for (int i = 0; i < nodes.Length; i ++)
        {
            if (PlayAreaWall.IsInArea(nodes[i].transform.position, safeZoneOnly))
            {
                dist = Vector3.SqrMagnitude(nodes[i].position - toPoint);
                if (dist < bestDist)
                {
                    bestNode = nodes[i];
                    bestDist = dist;
                }
            }
        }
        return bestNode;
    }

    public Transform NextNode(Transform fromNode, bool safeZoneOnly = false)
    {
        int nodeIndex;
        for (int i = 0; i < nodes.Length; i ++)
        {
            if (nodes[i] == fromNode)
            {
                // j runs from 1 to Length-1, so each other node is tried once going forward,
                // wrapping past the end. For example, with 4 nodes and fromNode at index 2 the
                // order is 3, 0, 1, and fromNode itself is never returned.
                for (int j = 1; j < nodes.Length; j ++)
                {
                    nodeIndex = (i + j) % nodes.Length;
                    if (nodeIndex == i) break;
                    if (PlayAreaWall.IsInArea(nodes[nodeIndex].transform.position, safeZoneOnly))
                    {
                        return nodes[nodeIndex];
                    }
                }
            }
        }
        // Reached when fromNode is not in the array, or no other node passes the area check.
        return null;
    }

    public Transform PreviousNode(Transform fromNode, bool safeZoneOnly = false)
    {
        int nodeIndex;
        for (int i = 0; i < nodes.Length; i ++)
        {
            if (nodes[i] == fromNode)
            {
                for (int j = 1; j < nodes.Length; j ++)
                {
                    // Adding Length before the modulo keeps the index non-negative, because C# %
                    // keeps the sign of a negative left side. With 4 nodes and fromNode at index
                    // 1, the order is 0, 3, 2.
                    nodeIndex = (i - j + nodes.Length) % nodes.Length;
                    if (nodeIndex == i) break;
                    if (PlayAreaWall.IsInArea(nodes[nodeIndex].transform.position, safeZoneOnly))
                    {
                        return nodes[nodeIndex];
                    }
                }
            }
        }
        return null;
    }


    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        int i;
        for (i = 0; i < nodes.Length; i++)
        {
            Gizmos.DrawSphere(nodes[i].position, 0.2f);
        }

        var path = new NavMeshPath();
        for (i = 0; i < nodes.Length - 1; i++)
        {
            // Draw a line between the two current waypoints
            NavMesh.CalculatePath(nodes[i].position, nodes[i + 1].position, NavMesh.AllAreas, path);
            for (int j = 0; j < path.corners.Length - 1; j++)
            {
                // The colour moves from yellow toward red by i / Length, so later legs look
                // redder.
                Gizmos.color = Color.Lerp(Color.yellow, Color.red, (float)i / (float)nodes.Length);
                Gizmos.DrawLine(path.corners[j], path.corners[j + 1]);
            }
        }
        if (nodes.Length > 1)
        {
            // The closing leg from the last node to the first reuses the same path object and is
            // skipped when there is only one node.
            NavMesh.CalculatePath(nodes[nodes.Length - 1].position, nodes[0].position, NavMesh.AllAreas, path);
            for (int j = 0; j < path.corners.Length - 1; j++)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(path.corners[j], path.corners[j + 1]);
            }
        }
    }
}
