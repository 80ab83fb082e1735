using UnityEngine;
using System.Collections;

/// <summary>
/// A coroutine that belongs to no object and can be killed from outside.
/// </summary>
public class Job
{
    private class JobRunner : MonoBehaviour
    {
    }

    private static JobRunner runner;

    private readonly IEnumerator routine;
    private bool killed;

    public bool running { get; private set; }

    public Job(IEnumerator routine, bool startNow = true)
    {
        this.routine = routine;
        if (startNow)
            Start();
    }

    private void Start()
    {
        if (runner == null)
        {
            GameObject go = new GameObject("Jobs");
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<JobRunner>();
        }
        running = true;
        runner.StartCoroutine(Run());
    }

    public void Kill()
    {
        killed = true;
        running = false;
    }

    private IEnumerator Run()
    {
        // The first step waits a frame, so that whoever made the job holds it (State.AddJob) before
        // the job can change anything.
        yield return null;
        while (!killed && routine.MoveNext())
            yield return routine.Current;
        running = false;
    }
}
