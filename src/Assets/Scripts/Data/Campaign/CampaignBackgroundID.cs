/*
 * Visual themes for a campaign background; Default has value 0 and is the default.
 */
namespace Assets.Scripts.Data.Campaign
{
	public enum CampaignBackgroundID
	{
		Default,
		Stone,
		Desert,
		Ice,
		Lava,
		Sky
	}
}
