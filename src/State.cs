using System.Collections.Generic;

/// <summary>
/// A state of a SimpleFSM: its name and the jobs that run while it is the current one.
/// </summary>
public class State
{
    public string name;

    private readonly List<Job> jobs = new List<Job>();

    public State(string name)
    {
        this.name = name;
    }

    public void AddJob(Job job)
    {
        jobs.Add(job);
    }

    public void ClearJobs()
    {
        foreach (Job job in jobs)
            job.Kill();
        jobs.Clear();
    }
}
