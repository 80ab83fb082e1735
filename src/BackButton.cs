using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the device's back key presses: of the active ones, the one with the highest priority.
/// </summary>
public class BackButton : MonoBehaviour
{
    public int priority;

    public virtual void Press()
    {
        GetComponent<Button>().onClick.Invoke();
    }
}
