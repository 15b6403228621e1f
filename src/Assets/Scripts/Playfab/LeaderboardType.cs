/*
 * Lists leaderboard kinds; lowercase none is zero, the default when unset.
 */
namespace Assets.Scripts.Playfab
{
	public enum LeaderboardType
	{
		none,
		Global,
		YourPos,
		Country,
		TournamentDaily,
		TournamentWeekly,
		TournamentMonthly,
		CampaignStars,
		Deathmatch
	}
}
