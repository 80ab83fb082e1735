// Stand-in for Google's ARCore SDK, a device that is absent: the session has not started tracking
// (status None) and has found no planes, until a test feeds it (Session.Feed).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace GoogleARCore
{
    public enum SessionStatus { None, Tracking, ErrorPermissionNotGranted, FatalError }

    public static class SessionStatusExtensions
    {
        public static bool IsError(this SessionStatus status) { return status >= SessionStatus.ErrorPermissionNotGranted; }
    }

    public enum TrackableQueryFilter { All, New }

    public class DetectedPlane { }

    public static class Session
    {
        static readonly List<(DetectedPlane plane, int frame)> planes = new List<(DetectedPlane, int)>();

        static Session() { Engine.Hook(Engine.Phase.Reset, () => { Status = SessionStatus.None; planes.Clear(); }); }

        public static SessionStatus Status { get; private set; }

        /// <summary>New: the planes first found in this frame.</summary>
        public static void GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter)
        {
            trackables.Clear();
            trackables.AddRange(planes.Where(p => filter == TrackableQueryFilter.All || p.frame == Time.frameCount).Select(p => p.plane).OfType<T>());
        }

        /// <summary>A test's frame: the session's status, and planes first found in the next frame.</summary>
        public static void Feed(SessionStatus status, params DetectedPlane[] newPlanes)
        {
            Status = status;
            planes.AddRange(newPlanes.Select(p => (p, Time.frameCount + 1)));
        }
    }
}

namespace GoogleARCore.Examples.Common
{
    /// <summary>Draws a detected plane; here it keeps the plane and draws nothing.</summary>
    public class DetectedPlaneVisualizer : MonoBehaviour
    {
        public DetectedPlane plane { get; private set; }

        public void Initialize(DetectedPlane plane) { this.plane = plane; }
    }
}
