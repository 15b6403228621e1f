namespace Assets.Scripts.Core.View.Screen
{
	/// <summary>
	/// String ids of the screens, each the name of its ScreenID (see ScreenUtils.ToStringID).
	/// </summary>
	public static class ScreenIDs
	{
		public const string MENU_SCREEN = nameof(ScreenID.Menu);
		public const string MULTIPLAYER_SCREEN = nameof(ScreenID.Multiplayer);
		public const string UNDEFINED_SCREEN = nameof(ScreenID.Undefined);
	}
}
