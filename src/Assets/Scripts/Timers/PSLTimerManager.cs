namespace Assets.Scripts.Timers
{
	public static class PSLTimerManager
	{
		/// <summary>
		/// The live ServerSpecialOfferTimers; it registers itself on Awake.
		/// </summary>
		public static ServerSpecialOfferTimers ServerSpecialOfferTimersRef;
	}
}
