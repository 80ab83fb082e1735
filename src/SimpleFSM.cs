using UnityEngine;

/// <summary>
/// A state machine: setting the state exits the old one (killing its jobs), then enters the new
/// one. No same-value short cut, and an Enter may set the state again.
/// </summary>
public abstract class SimpleFSM : MonoBehaviour
{
    private State _state;

    protected State state
    {
        get { return _state; }
        set
        {
            State old = _state;
            if (old != null)
                ExitState(old);
            _state = value;
            if (value != null)
                EnterState(value);
        }
    }

    protected virtual void EnterState(State s)
    {
    }

    protected virtual void ExitState(State s)
    {
        s.ClearJobs();
    }
}
