/*
 * Enumerates perk identifiers; Undefined is zero, the default for unset values.
 */
namespace Assets.Scripts.Objects.Perks
{
	public enum PerkID
	{
		Undefined,
		Heal,
		Weakness,
		Palisade,
		Slowdown,
		BallAim,
		Blessing,
		Haste,
		Fireball
	}
}
