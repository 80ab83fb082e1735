/*
 * Builds a shell of calibration node objects at a fixed radius around this object, each turned to
 * face the centre. It then keeps the shell centred under the camera horizontally. A coroutine
 * checks about once a second and sets the done flag once every spawned node has deactivated
 * itself, and IsDone exposes that flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ARCalibrationGuide : MonoBehaviour
{
    [SerializeField]
    private GameObject nodeProto;
    [SerializeField]
    private float radius;
    [SerializeField]
    private float minSpacing;

    private List<GameObject> nodes = new List<GameObject>();
    private bool isDone;

    private Camera _camera;
    private Camera camera
    {
        get
        {
            if (_camera == null)
            {
                _camera = Camera.main;
            }
            return _camera;
        }
    }

    private void Start()
    {
        SetUpNodes();
        StartCoroutine(DoneLoop());
    }

    private void LateUpdate()
    {
        // Only x and z follow the camera, so the shell keeps its own height.
        transform.position = new Vector3(camera.transform.position.x, transform.position.y, camera.transform.position.z);
    }

    private IEnumerator DoneLoop()
    {
        while (!isDone)
        {
            yield return Util.WaitForSeconds(1f, 0.1f);
            bool done = true;
            foreach (var node in nodes)
            {
                if (node.activeSelf)
                {
                    done = false;
                    break;
                }
            }
            // Once set, the loop ends and isDone stays true. With no nodes, the first check
            // already passes.
            if (done) isDone = true;
        }
    }

    private void SetUpNodes()
    {
        Vector3 toNode;
        float circumference = 2f * Mathf.PI * radius;
        // For example, radius 1 and minSpacing 0.5 give a circumference of about 6.283, a quantity
        // of 12 and a ring step of 15 degrees. If the circumference is below minSpacing, quantity
        // is 0 and the float step becomes infinity, so only the ring at 0 degrees is built.
        int quantity = Mathf.FloorToInt(circumference / minSpacing);
        float angleSpacing = 180f / quantity;
        float lengthwiseAngle = 0f;
        // Lengthwise iteration
        while (lengthwiseAngle <= 180f)
        {
            toNode = Vector3.up * radius;
            toNode = Quaternion.Euler(lengthwiseAngle, 0f, 0f) * toNode;
            // Zeroing y leaves the ring's horizontal radius, radius·sin(angle). At 0 and 180
            // degrees this is 0, so widthwiseQuantity is 0 and the step is infinite, which places
            // one node and ends the inner loop.
            toNode.y = 0f;
            // Widthwise iteration
            float widthwiseCircumference = 2f * Mathf.PI * toNode.magnitude;
            int widthwiseQuantity = Mathf.FloorToInt(widthwiseCircumference / minSpacing);
            float widthwiseSpacing = 180f / widthwiseQuantity;
            float widthwiseAngle = 0f;
            while (widthwiseAngle < 360f)
            {
                toNode = Vector3.up * radius;
                toNode = Quaternion.Euler(lengthwiseAngle, 0f, 0f) * toNode;
                // The offset is tilted about x to the ring's angle, then turned about y to the
                // node's place on the ring.
                toNode = Quaternion.Euler(0f, widthwiseAngle, 0f) * toNode;
                GameObject clone = Instantiate(nodeProto, transform);
                clone.SetActive(true);
                clone.transform.position = transform.position + toNode;
                // Each node's forward points toward the centre. ARCalibrationNode relies on this
                // when it compares the camera's forward with the node's -forward.
                clone.transform.rotation = Quaternion.LookRotation(-toNode);
                nodes.Add(clone);
                widthwiseAngle += widthwiseSpacing;
            }
            lengthwiseAngle += angleSpacing;
        }
    }

    public bool IsDone()
    {
        return isDone;
    }
}
