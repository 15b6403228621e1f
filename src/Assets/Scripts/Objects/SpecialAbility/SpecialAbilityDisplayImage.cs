/*
 * Lists images displayed for a special ability; Default is value zero.
 */
namespace Assets.Scripts.Objects.SpecialAbility
{
	public enum SpecialAbilityDisplayImage
	{
		Default,
		Attack,
		Defense,
		Speed,
		LifeDrain
	}
}
