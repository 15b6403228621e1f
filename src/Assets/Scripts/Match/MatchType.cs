/*
 * Kinds of match; Tutorial has value 0, so it is the default value.
 */
namespace Assets.Scripts.Match
{
	public enum MatchType
	{
		Tutorial,
		Multiplayer,
		Tournament,
		Campaign,
		MultiplayerDeathmatch
	}
}
