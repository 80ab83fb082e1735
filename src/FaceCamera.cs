using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    void Update()
    {
        if (Camera.main != null)
        {
            // The Y offset is dropped so the object turns only around the vertical axis; right
            // under the camera the direction is zero and the object keeps its facing.
            Vector3 look = new Vector3(Camera.main.transform.position.x - this.transform.position.x, 0,
                Camera.main.transform.position.z - this.transform.position.z);
            if (look != Vector3.zero)
            {
                transform.rotation = Quaternion.LookRotation(look);
            }
        }
    }
}
