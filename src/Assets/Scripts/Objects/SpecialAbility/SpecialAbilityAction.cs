/*
 * Enumerates the actions a special ability can perform. None is zero, so an unset action reads as
 * None. Values are implicit and sequential, so inserting a member shifts every later value.
 */
namespace Assets.Scripts.Objects.SpecialAbility
{
	public enum SpecialAbilityAction
	{
		None,
		Heal,
		Touch,
		Resurrect,
		Petrify,
		Drain,
		Stun,
		Damage,
		Magic,
		Steal,
		Armor,
		Plague,
		Cannonball,
		Rejuvenation,
		Dagger,
		Pitchfork,
		Weakness,
		Strength,
		Shield,
		Fireball,
		Berserk,
		Slap,
		Deadwave,
		Rockets,
		Shuriken,
		Firewave,
		QuickHeal,
		BerserkSabre,
		Shotgun,
		Hook,
		Revive,
		RaiseSkeleton,
		Teleporter
	}
}
