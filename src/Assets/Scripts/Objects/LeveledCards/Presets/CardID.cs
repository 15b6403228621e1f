/*
 * Enumerates card identifiers; Undefined comes first, so it is value zero and the default for any
 * unset field.
 */
namespace Assets.Scripts.Objects.LeveledCards.Presets
{
	public enum CardID
	{
		Undefined,
		Wizzard,
		Genie,
		Cyclop,
		Minotaur,
		Goblin,
		Ogre,
		Paladin,
		Peasant,
		PlagueDoctor,
		Zombie,
		Mummy,
		Vampire,
		Skeleton,
		Gargoyle,
		Golem,
		Ent,
		Shaman,
		Pirategirl,
		Viking,
		Thief,
		Mech,
		Ninja,
		Efreet,
		Druid,
		Bandit,
		Dwarf,
	}
}
