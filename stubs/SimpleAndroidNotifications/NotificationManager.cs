// Stand-in for Simple Android Notifications: records scheduled and cancelled notifications; the host sets the one that launched the app.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Dollar }

    public enum NotificationExecuteMode { Inexact, Exact }

    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public bool Sound;
        public bool Vibrate;
        public bool Light;
        public Color LightColor;
        public NotificationIcon SmallIcon;
        public string LargeIcon;
        public NotificationExecuteMode ExecuteMode;
        public string CallbackData;
    }

    public static class NotificationManager
    {
        private static int _lastId;

        /// <summary>Every notification scheduled, in order (host side).</summary>
        public static readonly List<NotificationParams> Sent = new List<NotificationParams>();

        /// <summary>How many times CancelAll was called (host side).</summary>
        public static int CancelAllCount;

        /// <summary>The notification that launched the app, set by the host (null: not launched from one). It is the plugin's
        /// NotificationCallback, whose source ships with the game (src/Assets/SimpleAndroidNotifications), hence object/dynamic here.</summary>
        public static object LaunchCallback;

        /// <summary>Schedules the notification and returns its id (a new increasing id when none is set).</summary>
        public static int SendCustom(NotificationParams notificationParams)
        {
            if (notificationParams.Id == 0)
                notificationParams.Id = ++_lastId;
            Sent.Add(notificationParams);
            return notificationParams.Id;
        }

        public static void CancelAll() => CancelAllCount++;

        public static dynamic GetNotificationCallback() => LaunchCallback;
    }
}
