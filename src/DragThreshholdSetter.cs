using UnityEngine;

// This is attached to the Event System prefab. Adjust the pixel drag threshhold so that it's
// significant to the physical size of the phone.
public class DragThreshholdSetter : MonoBehaviour
{
    void Start()
    {
        UnityEngine.EventSystems.EventSystem eventSystem = GetComponent<UnityEngine.EventSystems.EventSystem>();
        int oldThreshhold = eventSystem.pixelDragThreshold;
        // About 1/64 inch in pixels; at 320 dpi this is 5 pixels, and at 160 dpi it floors to 2.
        eventSystem.pixelDragThreshold = Mathf.FloorToInt(0.015723271f * Screen.dpi);

        // Screen.dpi can be 0 when unknown, so 5 pixels is the lowest threshold allowed.
        if (eventSystem.pixelDragThreshold < 5)
        {
            eventSystem.pixelDragThreshold = 5;
        }

        // These have to be int threshholds, so you'll get values stepped instead of smooth.
    }
}
