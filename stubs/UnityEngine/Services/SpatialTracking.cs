// Stand-in for UnityEngine.SpatialTracking.TrackedPoseDriver: it moves its object to the pose the
// device tracks; no tracking device is here, so it leaves the object where it is.
namespace UnityEngine.SpatialTracking
{
    public class TrackedPoseDriver : MonoBehaviour { }
}
