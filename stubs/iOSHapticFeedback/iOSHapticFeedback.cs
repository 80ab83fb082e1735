// Stand-in for the iOSHapticFeedback plug-in, a device (the phone's vibration motor): it keeps the last
// feedback it was asked for.
using UnityEngine.StandIn;

public class iOSHapticFeedback
{
    public enum iOSFeedbackType { SelectionChange }

    public static iOSHapticFeedback Instance { get; private set; } = new iOSHapticFeedback();

    static iOSHapticFeedback() { Engine.Hook(Engine.Phase.Reset, () => Instance = new iOSHapticFeedback()); }

    public iOSFeedbackType? lastTriggered;

    public void Trigger(iOSFeedbackType feedbackType) { lastTriggered = feedbackType; }
}
