/*
 * Schedules local mobile notifications while the app is paused and clears them when it returns,
 * and picks a click reward when the app was opened from a notification. On pause, each configured
 * fixed-delay notification is sent, and so are the free-chest and chest-opening notifications,
 * whose delay is the remaining time of a running timer. On Awake and on resume, all pending
 * notifications are cancelled and the launching notification's callback, if any, is read. Awake
 * then matches that callback's id against the configured notifications to choose the reward.
 */
using System;
using DorlaVia.Utils;
using DorlaVia.Timer;
using Assets.SimpleAndroidNotifications;
using Assets.Scripts.Utils.Analytics;
using UnityEngine;
using Assets.Scripts.Utils.I2Utils;
using Assets.Scripts.Data;
using Assets.Scripts.Data.ConditionalReward;

namespace Assets.Scripts.Mobile
{
	public class NotificationsManager : MonoBehaviour
	{
		/// <summary>
		/// Sent on every pause, each with its own DelayInSeconds; Awake also searches these first
		/// when matching a callback id.
		/// </summary>
		public BaseNotification[] BaseNotifications;
		[Space(10)]
		public DynamicNotification StadiumUpdateNotification;
		[Header ("Daily Reward")]
		public DynamicNotification DailyRewardNotification;
		[Header ("Free Chest")]
		public string FreeChestFirstTimerID;
		public DynamicNotification FreeChestFirstNotification;
		[Header ("Chest Opening")]
		public string ChestOpeningTimerID;
		public DynamicNotification ChestOpeningNotification;
		[Header ("No Chest Opening")]
		public BaseNotification NoChestOpeningNotification;

		[Space(10)]
		public MultiReward ClickReward;

		NotificationCallback _notificationCallback;

		/// <summary>
		/// Reads and writes through GlobalData.ApplicationData, so the value lives with the
		/// application data rather than in this component.
		/// </summary>
		public long DailyRewardOpenedTicks
		{
			get { return GlobalData.ApplicationData.DailyRewardOpenedTicks; }
			set	{ GlobalData.ApplicationData.DailyRewardOpenedTicks = value; }
		}

		public NotificationCallback NotificationCallback
		{
			get { return _notificationCallback; }
		}

		public void Awake()
		{
			// Must run before the matching below so that _notificationCallback holds the launching
			// notification's callback.
			ReInit();
			if (_notificationCallback != null)
			{
				for (int i = 0; i < BaseNotifications.Length; i++)
				{
					var notification = BaseNotifications[i];
					// The first entry with a matching UniqueID wins, so duplicate ids resolve to
					// the earlier array element.
					if (notification.UniqueID == _notificationCallback.Id)
					{
						ClickReward = notification.ClickReward;
						break;
					}
				}
				
				// The daily reward notification is only considered when no base notification
				// supplied a reward, so ClickReward is still null.
				if (ClickReward == null && DailyRewardNotification.UniqueID == _notificationCallback.Id)
					ClickReward = DailyRewardNotification.ClickReward;
				
				GlobalAnalytics.LogNotificationCallback(NotificationCallback.Data);
			}
		}

		/// <summary>
		/// Pausing schedules the notifications and resuming cancels them again, so notifications
		/// are only pending while the app is in the background.
		/// </summary>
		public void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				ReapplyNotifications();
			}
			else
			{
				ReInit();
			}
		}

		void ReInit()
		{
			// Clears everything scheduled on the last pause, so each pause rebuilds the full set
			// from scratch.
			NotificationManager.CancelAll();
			_notificationCallback = NotificationManager.GetNotificationCallback();

			if (_notificationCallback != null)
			{
			}
		}

		void ReapplyNotifications()
		{
			// Base Notifications
			if (BaseNotifications != null)
			{
				for (int i = 0; i < BaseNotifications.Length; i++)
				{
					var notificationBaseParams = GetNotificationParams(BaseNotifications[i]);
					NotificationManager.SendCustom(notificationBaseParams);
				}
			}

			// Daily Reward Notification
			if (GlobalData.ApplicationData.DailyRewNotifEnabled)
			{
			}

			// Free Chest First Timer Notification
			if (GlobalData.ApplicationData.FreeChestNotifEnabled && !string.IsNullOrEmpty(FreeChestFirstTimerID))
			{
				TimerInfoSO freeChestFirstTimer = Singleton<TimerManager>.Instance.tm.GetRunningTimerInfo(FreeChestFirstTimerID);

				// Nothing is scheduled unless a running timer is returned for the configured id.
				if (freeChestFirstTimer != null)
				{
					var notificationParams = GetNotificationParams(FreeChestFirstNotification);
					// The delay is the timer's seconds to expiration: with 90 seconds left at
					// pause, the notification fires 90 seconds later.
					notificationParams.Delay = TimeSpan.FromSeconds(Singleton<TimerManager>.Instance.tm.GetTimerExpirationDuration(freeChestFirstTimer));
					NotificationManager.SendCustom(notificationParams);
				}
			}

			// Chest Opening Notification
			if (GlobalData.ApplicationData.ChestOpeningNotifEnabled && !string.IsNullOrEmpty(ChestOpeningTimerID))
			{
				TimerInfoSO chestOpeningTimer = Singleton<TimerManager>.Instance.tm.GetRunningTimerInfo(ChestOpeningTimerID);

				if (chestOpeningTimer != null)
				{
					var notificationParams = GetNotificationParams(ChestOpeningNotification);
					notificationParams.Delay = TimeSpan.FromSeconds(Singleton<TimerManager>.Instance.tm.GetTimerExpirationDuration(chestOpeningTimer));
					NotificationManager.SendCustom(notificationParams);
				}
			}
		}

		/// <summary>
		/// Title and message are translated when this is called, so they use the language active at
		/// pause time. UniqueStringID travels as callback data.
		/// </summary>
		NotificationParams GetNotificationParams(BaseNotification baseNotification)
		{
			return new NotificationParams
			{
				Id = baseNotification.UniqueID,
				Delay = TimeSpan.FromSeconds(baseNotification.DelayInSeconds),
				Title = baseNotification.TitleTerm.GetTranslation(),
				Message = baseNotification.MessageTerm.GetTranslation(),
				Sound = baseNotification.Sound,
				Vibrate = baseNotification.Vibrate,
				Light = baseNotification.Light,
				LightColor = baseNotification.LightColor,
				SmallIcon = baseNotification.SmallIcon,
				LargeIcon = baseNotification.LargeIcon,
				ExecuteMode = baseNotification.ExecuteMode,
				CallbackData = baseNotification.UniqueStringID,
			};
		}

		/// <summary>
		/// Delay is left at its default of zero; callers set it from a timer before sending.
		/// </summary>
		NotificationParams GetNotificationParams(DynamicNotification dynamicNotification)
		{
			return new NotificationParams
			{
				Id = dynamicNotification.UniqueID,
				Title = dynamicNotification.TitleTerm.GetTranslation(),
				Message = dynamicNotification.MessageTerm.GetTranslation(),
				Sound = dynamicNotification.Sound,
				Vibrate = dynamicNotification.Vibrate,
				Light = dynamicNotification.Light,
				LightColor = dynamicNotification.LightColor,
				SmallIcon = dynamicNotification.SmallIcon,
				LargeIcon = dynamicNotification.LargeIcon,
				ExecuteMode = dynamicNotification.ExecuteMode,
				CallbackData = dynamicNotification.UniqueStringID,
			};
		}

		private static bool ButtonPressed(string message)
		{
			return GUILayout.Button(message, GUILayout.Height(Screen.height * 0.2f), GUILayout.Width(Screen.width));
		}
	}

	/// <summary>
	/// Notification configuration with a fixed delay after pause.
	/// </summary>
	[Serializable]
	public class BaseNotification
	{
		public int UniqueID;
		public string UniqueStringID;
		public int DelayInSeconds;
		public I2TermSelector TitleTerm;
		public I2TermSelector MessageTerm;
		public bool Sound = true;
		public bool Vibrate = true;
		public bool Light = true;
		public Color LightColor = Color.red;
		public NotificationIcon SmallIcon = NotificationIcon.Dollar;
		public string LargeIcon = "app_icon";
		public NotificationExecuteMode ExecuteMode = NotificationExecuteMode.Exact;
		public MultiReward ClickReward;
	}

	/// <summary>
	/// Same settings as BaseNotification but without a delay field, because the delay is computed
	/// at scheduling time.
	/// </summary>
	[Serializable]
	public class DynamicNotification
	{
		public int UniqueID;
		public string UniqueStringID;
		public I2TermSelector TitleTerm;
		public I2TermSelector MessageTerm;
		public bool Sound = true;
		public bool Vibrate = true;
		public bool Light = true;
		public Color LightColor = Color.red;
		public NotificationIcon SmallIcon = NotificationIcon.Dollar;
		public string LargeIcon = "app_icon";
		public NotificationExecuteMode ExecuteMode = NotificationExecuteMode.Exact;
		public MultiReward ClickReward;
	}
}
