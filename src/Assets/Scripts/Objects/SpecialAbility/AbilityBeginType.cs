/*
 * Lists how a special ability begins; Throw is zero, the default.
 */
namespace Assets.Scripts.Objects.SpecialAbility
{
	public enum AbilityBeginType
	{
		Throw,
		Self,
		Cast,
		Get
	}
}
