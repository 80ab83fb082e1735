using UnityEngine;

/// <summary>
/// The ground's surface types, for the footstep sounds.
/// </summary>
public class FootstepController : MonoBehaviour
{
    public static FootstepController Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public int GetSurfaceType(Vector3 position)
    {
        // TODO [11]
        return 0;
    }
}
