/*
 * Draws a two-point laser across several line renderers, fires a muzzle flash at its start, then
 * thins the beams and hands itself back to the object pool. Awake records each renderer's width so
 * that Show can restore it. Update shrinks every width each frame until the pooled destroy queued
 * in Show after timeToLive.
 */
using UnityEngine;

public class DroneLaser : MonoBehaviour
{
    [SerializeField] private LineRenderer[] lineRenderers;
    [SerializeField] private float timeToLive;
    [SerializeField] private GameObject muzzleFlash;

    private float[] defaultWidths;

    private void Awake()
    {
        defaultWidths = new float[lineRenderers.Length];
        for (int i = 0; i < lineRenderers.Length; i++)
        {
            defaultWidths[i] = lineRenderers[i].widthMultiplier;
        }
    }

    public void Show(Vector3 startPoint, Vector3 endPoint)
    {
        for (int i = 0; i < lineRenderers.Length; i++)
        {
            lineRenderers[i].positionCount = 2;
            lineRenderers[i].SetPosition(0, startPoint);
            lineRenderers[i].SetPosition(1, endPoint);

            // A reused instance comes back with the width that Update shrank, possibly to zero, so
            // the recorded width is restored here.
            lineRenderers[i].widthMultiplier = defaultWidths[i];
        }

        muzzleFlash.transform.position = startPoint;
        muzzleFlash.transform.rotation = Quaternion.LookRotation(endPoint - startPoint);
        ParticleSystem[] particleSystems = muzzleFlash.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Play();
        }

        ObjectPoolManager.DestroyPooled(gameObject, timeToLive);
    }

    private void Update()
    {
        for (int i = 0; i < lineRenderers.Length; i++)
        {
            // Shrinks by one unit per second and stops at zero. For example, a width of 0.5 is
            // gone after half a second.
            lineRenderers[i].widthMultiplier = Mathf.MoveTowards(lineRenderers[i].widthMultiplier, 0, 1 * Time.deltaTime);
        }
    }
}
