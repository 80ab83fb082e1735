// Stand-in for the iOSHapticFeedback plug-in, a device (the phone's vibration motor), absent: nothing
// vibrates.
public class iOSHapticFeedback
{
    public enum iOSFeedbackType { SelectionChange }

    public static iOSHapticFeedback Instance { get; } = new iOSHapticFeedback();

    public void Trigger(iOSFeedbackType feedbackType) { }
}
