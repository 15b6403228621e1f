/*
 * Chest identifiers numbered by declaration order, so Bronze is 6, after Free at 5; Undefined is
 * the default.
 */
namespace Assets.Scripts.Objects.Chests
{
	public enum ChestID
	{
		Undefined,
		Wooden,
		Silver,
		Gold,
		Diamond,
		Free,
		Bronze,
		Skull,
		Tutorial,
		PlayerBoxRare,
		PlayerBoxEpic,
		Legendary,
		Epic,
		CampaignWooden,
		CampaignBronze,
		CampaignSilver,
		CampaignGold,
		CampaignDiamond,
		PerkTutorial,
		BronzeTutorial
	}
}
