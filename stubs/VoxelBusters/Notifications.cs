// Stand-in for the VoxelBusters plug-in's local notifications, the phone's: what the game schedules is
// logged and kept (scheduled) until cancelled; nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace VoxelBusters.NativePlugins
{
    public class LocalNotification
    {
        public string message;
        public DateTime fireDate;
        public bool sound;
    }

    public class NotificationService
    {
        public readonly List<LocalNotification> scheduled = new List<LocalNotification>();

        public NotificationService() { Engine.Hook(Engine.Phase.Reset, scheduled.Clear); }

        public void RegisterNotificationTypes() { }

        public void CancelAllLocalNotifications() { scheduled.Clear(); }

        public void ScheduleLocalNotification(LocalNotification notification)
        {
            Debug.Log("Notification at " + notification.fireDate.ToString("u") + ": " + notification.message);
            scheduled.Add(notification);
        }
    }
}
