namespace Assets.Scripts.Core.View.Screen
{
	/// <summary>
	/// String ids of the screens, each the name of its ScreenID (see ScreenUtils.ToStringID).
	/// </summary>
	public static class ScreenIDs
	{
		public const string MENU_SCREEN = nameof(ScreenID.Menu);
		public const string LEVEL_SCREEN = nameof(ScreenID.Level);
		public const string LEVEL_DM_SCREEN = nameof(ScreenID.LevelDM);
		public const string MULTIPLAYER_SCREEN = nameof(ScreenID.Multiplayer);
		public const string ALBUM_SCREEN = nameof(ScreenID.Album);
		public const string STADIUM_SCREEN = nameof(ScreenID.Stadium);
		public const string REWARDS_SCREEN = nameof(ScreenID.Rewards);
		public const string TOURNAMENT_SCREEN = nameof(ScreenID.Tournament);
		public const string UNDEFINED_SCREEN = nameof(ScreenID.Undefined);
		public const string CAMPAIGN_SCREEN = nameof(ScreenID.Campaign);
		public const string CLANS_SCREEN = nameof(ScreenID.Clans);
		public const string TUTORIAL_LEVEL_SCREEN = nameof(ScreenID.TutorialLevel);
	}
}
