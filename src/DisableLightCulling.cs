/*
 * Sets the attached Light's shadow cull distance to 99999 for all 32 layers.
 */
using UnityEngine;

public class DisableLightCulling : MonoBehaviour 
{
    private void Start()
    {
        float[] distances = new float[32];
        for (int i = 0; i < distances.Length; i++)
            distances[i] = 99999;
        GetComponent<Light>().layerShadowCullDistances = distances;
    }
}
