/*
 * Sends the game's shop, screen, card trade and notification events to Firebase Analytics under
 * fixed event and parameter names.
 */
using Firebase.Analytics;

namespace Assets.Scripts.Utils.Analytics
{
	/// <summary>
	/// The game's analytics events, sent to Firebase Analytics.
	/// </summary>
	public static class GlobalAnalytics
	{
		public static void LogShopScreenShow(string tab, string screen)
		{
			FirebaseAnalytics.LogEvent("shop_screen_show", new Parameter("tab", tab), new Parameter("screen", screen));
		}

		public static void LogNewScreen(string screen, PuppetScreenClass screenClass)
		{
			// The screen class is sent as its ToString text.
			FirebaseAnalytics.LogEvent("screen_view", new Parameter("screen_name", screen), new Parameter("screen_class", screenClass.ToString()));
		}

		public static void LogCardTrade(string cardId, int level)
		{
			// The level is sent as a long, Firebase's integer parameter type.
			FirebaseAnalytics.LogEvent("card_trade", new Parameter("card_id", cardId), new Parameter("level", (long)level));
		}

		public static void LogNotificationCallback(string data)
		{
			FirebaseAnalytics.LogEvent("notification_open", "data", data);
		}
	}
}
