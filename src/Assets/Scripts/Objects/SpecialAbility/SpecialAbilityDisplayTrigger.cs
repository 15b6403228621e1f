/*
 * Names display triggers for special ability effects; HealTrigger is zero, so it is the default
 * value.
 */
namespace Assets.Scripts.Objects.SpecialAbility
{
	public enum SpecialAbilityDisplayTrigger
	{
		HealTrigger,
		IncreaseValueTrigger,
		DecreaseValueTrigger,
		PoisonTrigger,
		ResurrectionTrigger,
		GetCoinsTrigger,
		MagicTrigger,
		StunTrigger,
		DefenseTrigger,
		ExplodeTrigger,
		RejuvenationTrigger,
		HealRadiusTrigger
	}
}
