/*
 * Stores a static offset scaled by 30. TransformPoint and InverseTransformPoint both return their
 * input unchanged, so Update writes the local position back as it was.
 */
using UnityEngine;
using UnityEngine.SpatialTracking;

[RequireComponent(typeof(TrackedPoseDriver))]
public class ArCoreCameraScaler : MonoBehaviour
{
    private static Vector3 offset = Vector3.zero;

    public static void SetOffset(Vector3 untransformedOffset)
    {
        // For example, (0.1, 0, 0) is stored as (3, 0, 0).
        offset = untransformedOffset * 30f;
    }

    void Update()
    {
        transform.localPosition = TransformPoint(transform.localPosition);
    }

    public static Vector3 TransformPoint(Vector3 pt)
    {
        return pt;
    }

    public static Vector3 InverseTransformPoint(Vector3 pt)
    {
        return pt;
    }
}
