using DorlaVia.Timer;
using DorlaVia.Utils;
using UnityEngine;

namespace Assets.Scripts.Timers
{
	/// <summary>
	/// One TimerController per running server-offer timer (a TimerManager timer named by the offer
	/// id), made on this object when first asked for.
	/// </summary>
	public class ServerSpecialOfferTimers : MonoBehaviour
	{
		void Awake()
		{
			PSLTimerManager.ServerSpecialOfferTimersRef = this;
		}

		/// <summary>
		/// Null when no timer with the id runs.
		/// </summary>
		public TimerController GetRunningTimerWithID(string id)
		{
			if (!Singleton<TimerManager>.Instance.tm.IsTimerRunning(id))
				return null;
			foreach (var timer in GetComponentsInChildren<TimerController>(true))
				if (timer.TimerID == id)
					return timer;
			var created = gameObject.AddComponent<TimerController>();
			created.TimerID = id;
			return created;
		}
	}
}
