using UnityEngine;

public class DisableShimForAnim : MonoBehaviour
{
    /// <summary>
    /// Public so an animation event can call it to hide the object.
    /// </summary>
    public void Disable()
    {
        // This is here to make the animation work.
        gameObject.SetActive(false);
    }
}
