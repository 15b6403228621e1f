// Stand-in for Simple Android Notifications: keeps the pending (scheduled, not cancelled) notifications; the host sets the one that launched the app.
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

        /// <summary>The notifications scheduled and not cancelled, in order (host side).</summary>
        public static readonly List<NotificationParams> Pending = new List<NotificationParams>();

        /// <summary>The notification that launched the app, set by the host (null: not launched from one). It is the plugin's
        /// NotificationCallback, whose source ships with the game (src/Assets/SimpleAndroidNotifications), hence object/dynamic here.</summary>
        public static object LaunchCallback;

        /// <summary>Schedules the notification and returns its id (a new increasing id when none is set).</summary>
        public static int SendCustom(NotificationParams notificationParams)
        {
            if (notificationParams.Id == 0)
                notificationParams.Id = ++_lastId;
            Pending.Add(notificationParams);
            return notificationParams.Id;
        }

        public static void CancelAll() => Pending.Clear();

        public static dynamic GetNotificationCallback() => LaunchCallback;

        internal static void Reset()
        {
            _lastId = 0;
            Pending.Clear();
            LaunchCallback = null;
        }
    }
}
