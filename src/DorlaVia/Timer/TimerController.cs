/*
 * Each frame, Update reads the shared TimerManagerCore and turns what it finds into the state and
 * time signals. Once Expired is set, by ExpireTimer or by the core, it stays until the timer runs
 * again.
 */
using DorlaVia.Utils;
using strange.extensions.signal.impl;
using UnityEngine;

namespace DorlaVia.Timer
{
	/// <summary>
	/// Follows the TimerManager timer with TimerID: each frame it sends the remaining seconds while
	/// the timer runs and signals every change of state.
	/// </summary>
	public class TimerController : MonoBehaviour
	{
		public enum TimerState
		{
			Undefined,
			NotRunning,
			Running,
			Expired
		}

		public string TimerID;

		public TimerState State { get; private set; }

		public Signal<TimerState> SignalOnTimerStateChange { get; } = new Signal<TimerState>();

		public Signal<double> SignalOnTimeChange { get; } = new Signal<double>();

		static TimerManagerCore Core
		{
			get { return Singleton<TimerManager>.Instance.tm; }
		}

		public void RunTimer(int hours, string id)
		{
			TimerID = id;
			// Hours become seconds; for example, 2 gives 7200.
			Core.StartTimer(id, hours * 3600.0);
			// Called at once, so the Running state and the first time value go out during RunTimer
			// instead of on the next frame.
			Update();
		}

		public void ExpireTimer()
		{
			var timer = Core.GetRunningTimerInfo(TimerID);
			// Moving EndTime to now leaves no time left, so the core reports the timer as expired
			// from then on.
			if (timer != null)
				timer.EndTime = Time.unscaledTime;
			SetState(TimerState.Expired);
		}

		void Update()
		{
			var timer = Core.GetRunningTimerInfo(TimerID);
			if (timer != null)
			{
				SetState(TimerState.Running);
				SignalOnTimeChange.Dispatch(Core.GetTimerExpirationDuration(timer));
			}
			else if (State != TimerState.Expired)
			{
				// An unknown id gives NotRunning.
				SetState(Core.IsTimerExpired(TimerID) ? TimerState.Expired : TimerState.NotRunning);
			}
		}

		void SetState(TimerState state)
		{
			// Listeners hear only real changes of state.
			if (State == state)
				return;
			State = state;
			SignalOnTimerStateChange.Dispatch(state);
		}
	}
}
