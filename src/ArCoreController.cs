using UnityEngine;
using GoogleARCore;

public class ARCoreController : MonoBehaviour
{
    [SerializeField]
    private GameObject TrackedPlanePrefab;

    private bool m_IsQuitting;
    private float enabledTime;

    private System.Collections.Generic.List<DetectedPlane> m_NewPlanes = new System.Collections.Generic.List<DetectedPlane>();
    private System.Collections.Generic.List<DetectedPlane> m_AllPlanes = new System.Collections.Generic.List<DetectedPlane>();

    private void OnEnable()
    {
        m_IsQuitting = false;
        enabledTime = Time.time;
    }

    /// <summary>
    /// The Unity Update() method.
    /// </summary>
    public void Update()
    {
        // Connection errors are ignored for the first second after enabling, while the session
        // starts up.
        if (Time.time > enabledTime + 1f)
        {
            _QuitOnConnectionErrors();
        }

        // If the session is not tracking, we are done with this update.
        if (Session.Status != SessionStatus.Tracking)
        {
            // While not tracking, the screen may sleep after 15 seconds and the status is logged
            // every frame.
            Screen.sleepTimeout = 15;
            Util.LogErrorFormat("Session status is {0}", Session.Status);
            return;
        }

        // Keeps the screen awake while tracking.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Iterate over planes found in this frame and instantiate corresponding GameObjects to visualize them.
        Session.GetTrackables<DetectedPlane>(m_NewPlanes, TrackableQueryFilter.New);
        for (int i = 0; i < m_NewPlanes.Count; i++)
        {
            // Instantiate a plane visualization prefab and set it to track the new plane. The transform is set to
            // the origin with an identity rotation since the mesh for our prefab is updated in Unity World
            // coordinates.
            GameObject planeObject = Instantiate(TrackedPlanePrefab, Vector3.zero, Quaternion.identity,
                transform);
            planeObject.GetComponent<GoogleARCore.Examples.Common.DetectedPlaneVisualizer>().Initialize(m_NewPlanes[i]);
        }
    }

    /// <summary>
    /// Quit the application if there was a connection error for the ARCore session.
    /// </summary>
    private void _QuitOnConnectionErrors()
    {
        // Quitting happens once; later frames do nothing.
        if (m_IsQuitting)
        {
            return;
        }

        // Quit if ARCore was unable to connect and give Unity some time for the toast to appear.
        if (Session.Status == SessionStatus.ErrorPermissionNotGranted)
        {
            _ShowAndroidToastMessage("Camera permission is needed to run this application.");
            m_IsQuitting = true;
            // OnQuitPressed is called straight after the toast is queued.
            ArUIController.Instance.OnQuitPressed();
        }
        else if (Session.Status.IsError())
        {
            _ShowAndroidToastMessage("ARCore encountered a problem connecting.  Please start the app again.");
            m_IsQuitting = true;
            ArUIController.Instance.OnQuitPressed();
        }
    }

    /// <summary>
    /// Show an Android toast message.
    /// </summary>
    /// <param name="message">Message string to show in the toast.</param>
    private void _ShowAndroidToastMessage(string message)
    {
        // Android only: goes through the Unity activity and runs on its UI thread, which a toast
        // requires.
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity =
            unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        if (unityActivity != null)
        {
            AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
            unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject toastObject = toastClass.CallStatic<AndroidJavaObject>(
                    "makeText", unityActivity, message, 0);
                toastObject.Call("show");
            }));
        }
    }
}
