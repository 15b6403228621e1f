using DorlaVia.Timer;

namespace Assets.Scripts.Timers
{
	/// <summary>
	/// The timer of the shop's free offer.
	/// </summary>
	public class FreeOfferTimerController : TimerController
	{
		public const string FreeOfferTimerID = "FreeOffer";

		void Awake()
		{
			TimerID = FreeOfferTimerID;
		}
	}
}
