using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorlaVia.Timer
{
	/// <summary>
	/// Timers by id on the engine's unscaled clock (Time.unscaledTime), so they run as frames pass.
	/// </summary>
	public class TimerManagerCore
	{
		readonly Dictionary<string, TimerInfoSO> _timers = new Dictionary<string, TimerInfoSO>();

		/// <summary>
		/// Starts (or restarts) the timer with the id to end in the given seconds.
		/// </summary>
		public TimerInfoSO StartTimer(string id, double seconds)
		{
			var timer = new TimerInfoSO { ID = id, EndTime = Time.unscaledTime + seconds };
			_timers[id] = timer;
			return timer;
		}

		public bool IsTimerRunning(string id)
		{
			return GetRunningTimerInfo(id) != null;
		}

		/// <summary>
		/// True for a started timer whose time is up; false for an unknown id.
		/// </summary>
		public bool IsTimerExpired(string id)
		{
			TimerInfoSO timer;
			return id != null && _timers.TryGetValue(id, out timer) && GetTimerExpirationDuration(timer) <= 0;
		}

		/// <summary>
		/// Null when the timer is unknown or expired.
		/// </summary>
		public TimerInfoSO GetRunningTimerInfo(string id)
		{
			TimerInfoSO timer;
			return id != null && _timers.TryGetValue(id, out timer) && GetTimerExpirationDuration(timer) > 0 ? timer : null;
		}

		/// <summary>
		/// Seconds until the timer ends (0 once it has).
		/// </summary>
		public double GetTimerExpirationDuration(TimerInfoSO timer)
		{
			return Math.Max(0, timer.EndTime - Time.unscaledTime);
		}
	}
}
