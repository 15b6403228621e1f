/*
 * Card rarities; each value's position indexes CardUpgradeConstants' price tables.
 */
namespace Assets.Scripts.Objects.LeveledCards.Presets
{
	public enum PlayerRarityTag
	{
		Common,
		Rare,
		Epic,
		Legendary
	}
}
