/*
 * Lists player size variants; Classic is value zero, the default.
 */
namespace Assets.Scripts.Objects.LeveledCards.Presets
{
	public enum PlayerSize
	{
		Classic,
		Small,
		Big,
		Boss1,
		Boss2
	}
}
