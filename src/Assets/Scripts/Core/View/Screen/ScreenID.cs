/*
 * Identifiers for the game's screens; Undefined is not first, so the default is Menu.
 */
namespace Assets.Scripts.Core.View.Screen
{
	public enum ScreenID
	{
		Menu,
		Level,
		LevelDM,
		Multiplayer,
		Album,
		Stadium,
		Rewards,
		Tournament,
		Undefined,
		Campaign,
		Clans,
		TutorialLevel
	}
}
