using UnityEngine;

/// <summary>
/// Moves the camera away during culling and back before rendering, so culling finds nothing to drop
/// while drawing uses the real view.
/// </summary>
public class DisableFrustumCulling : MonoBehaviour
{
    private Camera cam;

    bool started = false;

    Matrix4x4 cullingMatrix = Matrix4x4.identity;

    // Store the position/orientation of the camera if we have to move it to cull everything
    Vector3 preCullPosition;
    Quaternion preCullOrientation;

    void Start()
    {
        cam = GetComponent<Camera>();
    }

    // Called before the camera looks at anything
    void OnPreCull()
    {
        // The real pose is saved first; OnPreRender restores it, so these two callbacks must stay
        // paired on the same camera.
        preCullPosition = transform.position;
        preCullOrientation = transform.rotation;

        // We move the camera so it can't see anything, pointed away from everything
        transform.position = Vector3.up * 100;
        // Looks straight down from 100 units up, with forward as the up hint, since down and the
        // default up vector are parallel.
        transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
    }

    void OnPreRender()
    {
        // Return the camera to how it was so stuff gets rendered properly
        transform.position = preCullPosition;
        transform.rotation = preCullOrientation;
    }
}
