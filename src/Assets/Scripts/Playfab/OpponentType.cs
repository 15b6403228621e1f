/*
 * Distinguishes player opponents from boss opponents; Player is zero, the default.
 */
namespace Assets.Scripts.Playfab
{
	public enum OpponentType
	{
		Player,
		Boss
	}
}
