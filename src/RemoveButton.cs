/*
 * Exposes an OnPressed handler that does nothing when called.
 */
using UnityEngine;

public class RemoveButton : MonoBehaviour
{
    public void OnPressed()
    {

    }
}
