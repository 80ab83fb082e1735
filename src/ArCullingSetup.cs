/*
 * Waits about three seconds, copies the culling matrix of this object's camera, and destroys that
 * camera. Once the matrix is captured, OnPreCull applies it to arCamera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArCullingSetup : MonoBehaviour
{
    [SerializeField]
    private Camera arCamera;

    private Matrix4x4 cullingMatrix;
    private bool cullingMatrixSet;

    private IEnumerator Start()
    {
        yield return Util.WaitForSeconds(3f, 0.1f);
        cullingMatrix = GetComponent<Camera>().cullingMatrix;
        // This flag keeps OnPreCull from applying a default matrix before the capture.
        cullingMatrixSet = true;
        Destroy(GetComponent<Camera>());
    }

    private void OnPreCull()
    {
        if (cullingMatrixSet)
        {
            arCamera.cullingMatrix = cullingMatrix;
        }
    }
}
