namespace Assets.Scripts.Core.View.Screen
{
	public static class ScreenUtils
	{
		/// <summary>
		/// The string id of a screen, as in ScreenIDs.
		/// </summary>
		public static string ToStringID(this ScreenID id)
		{
			return id.ToString();
		}
	}
}
