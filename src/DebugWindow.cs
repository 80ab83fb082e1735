using UnityEngine;

/// <summary>
/// Diagnostic messages. Release builds have no on-screen window: they go to the log, uncoloured.
/// </summary>
public static class DebugWindow
{
    public static void PrintMessage(string message, Color color)
    {
        Debug.Log(message);
    }
}
