namespace Assets.Scripts.Timers
{
	/// <summary>
	/// The id of the shop's free offer timer.
	/// </summary>
	public static class FreeOfferTimerController
	{
		public const string FreeOfferTimerID = "FreeOffer";
	}
}
