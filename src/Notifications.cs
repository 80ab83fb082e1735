using System;
using VoxelBusters.NativePlugins;

/// <summary>
/// The phone's local notifications, through the native plug-in.
/// </summary>
public static class Notifications
{
    // A reminder to come back a day after the game was last left.
    private const int returnMinutes = 24 * 60;

    public static void RegisterForNotifications()
    {
        NPBinding.NotificationService.RegisterNotificationTypes();
    }

    public static void CancelAllNotifications()
    {
        NPBinding.NotificationService.CancelAllLocalNotifications();
    }

    public static void SetUpReturnNotifications()
    {
        SetLocalNotification(Localizer.String("return_reminder"), returnMinutes, true);
    }

    public static void SetLocalNotification(string message, int minutes, bool sound)
    {
        LocalNotification notification = new LocalNotification();
        notification.message = message;
        notification.fireDate = DateTime.Now.AddMinutes(minutes);
        notification.sound = sound;
        NPBinding.NotificationService.ScheduleLocalNotification(notification);
    }
}
