/*
 * Scales from 0 to 1.5 along a sine wave of about 1.27 cycles per second.
 */
using UnityEngine;

public class dotPulse : MonoBehaviour 
{

    void Update () 
    {
        transform.localScale = Mathf.InverseLerp(-1f, 1f, Mathf.Sin(Time.time * 8f)) * Vector3.one * 1.5f;
    }
}
