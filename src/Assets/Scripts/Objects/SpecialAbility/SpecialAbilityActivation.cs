/*
 * Lists how a special ability is activated; Default is value zero.
 */
namespace Assets.Scripts.Objects.SpecialAbility
{
	public enum SpecialAbilityActivation
	{
		Default,
		ByTouch,
		ByBall
	}
}
