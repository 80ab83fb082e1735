// Stand-in for the VoxelBusters native plug-in: the share sheet and native alerts are the device's. A
// shown sheet or alert is logged (the sheet kept for a test to read); its callback comes on a later
// frame with what a user who closed it gives (the sheet: CLOSED; the alert: no button).
using UnityEngine;
using UnityEngine.StandIn;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Internal;
using VoxelBusters.NativePlugins.UI;

public static class NPBinding
{
    public static NativeUI UI { get; } = new NativeUI();
    public static Sharing Sharing { get; } = new Sharing();
    public static NotificationService NotificationService { get; } = new NotificationService();
}

namespace VoxelBusters.NativePlugins
{
    public enum eShareResult { CLOSED }

    public class ShareSheet
    {
        public string Text { get; set; }
        public string URL { get; set; }
        public Texture2D image { get; private set; }

        public void AttachImage(Texture2D texture) { image = texture; }
    }
}

namespace VoxelBusters.NativePlugins.UI
{
    public delegate void AlertDialogCompletion(string buttonPressed);
}

namespace VoxelBusters.NativePlugins.Internal
{
    public delegate void SharingCompletion(eShareResult result);

    public class NativeUI
    {
        public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, AlertDialogCompletion onCompletion)
        {
            Debug.Log("Alert: " + title + ": " + message + " [" + string.Join(" | ", buttons) + "]");
            Later.Do(() => onCompletion?.Invoke(null));
        }

        public void SetPopoverPointAtLastTouchPosition() { }
    }

    public class Sharing
    {
        public ShareSheet lastShown;

        public Sharing() { Engine.Hook(Engine.Phase.Reset, () => lastShown = null); }

        public void ShowView(ShareSheet sheet, SharingCompletion onCompletion)
        {
            Debug.Log("Share sheet: " + sheet.Text + " " + sheet.URL + (sheet.image != null ? " [image]" : ""));
            lastShown = sheet;
            Later.Do(() => onCompletion?.Invoke(eShareResult.CLOSED));
        }
    }
}

namespace VoxelBusters.NativePlugins.Demo
{
    /// <summary>Base of the plug-in's demos for features this build leaves out.</summary>
    public class NPDisabledFeatureDemo : MonoBehaviour { }
}
