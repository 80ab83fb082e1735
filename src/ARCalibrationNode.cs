/*
 * A single calibration target that fills its image while the main camera looks toward it and
 * drains it otherwise. When the fill is full, it deactivates itself, which ARCalibrationGuide
 * counts toward completion. Nothing happens during the first 3 seconds after Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARCalibrationNode : MonoBehaviour
{
    [SerializeField]
    private float maxAngle;
    [SerializeField]
    private Image fillImage;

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

    private float startTime;
    private bool lookingAt;

    private void Start()
    {
        startTime = Time.time;
    }

    private void Update()
    {
        if (Time.time < startTime + 3f) return;
        // -forward points outward from the shell's centre, so a camera at the centre facing the
        // node gives an angle near 0.
        lookingAt = Vector3.Angle(camera.transform.forward, -transform.forward) <= maxAngle;
        if (lookingAt)
        {
            // The fill rises at 2 per second, so half a second of steady looking fills it.
            // MoveTowards lands exactly on 1, which the exact equality check below depends on.
            fillImage.fillAmount = Mathf.MoveTowards(fillImage.fillAmount, 1f, 2f * Time.deltaTime);
        }
        else
        {
            // Lerp drains a fraction of the remaining fill each frame, so it shrinks toward 0
            // without a fixed duration.
            fillImage.fillAmount = Mathf.Lerp(fillImage.fillAmount, 0f, 3f * Time.deltaTime);
        }
        // Done
        if (fillImage.fillAmount == 1f)
        {
            gameObject.SetActive(false);
        }
    }
}
