using System.Collections.Generic;
using DorlaVia.Utils;

namespace Assets.ExternalAssets.DorlaVia.CampaignSystem.MultiplayerSystem
{
    /// <summary>
    /// The multiplayer leagues, in ascending order of MinCrowns.
    /// </summary>
    public class MultiplayerLeaguesManager : Singleton<MultiplayerLeaguesManager>
    {
        public List<MultiplayerLeague> Leagues = new List<MultiplayerLeague>();

        /// <summary>
        /// The highest league the crowns reach; the first league below them all.
        /// </summary>
        public MultiplayerLeague GetLeagueByCrowns(int crowns)
        {
            MultiplayerLeague league = Leagues[0];
            foreach (MultiplayerLeague candidate in Leagues)
            {
                if (crowns >= candidate.MinCrowns)
                {
                    league = candidate;
                }
            }
            return league;
        }
    }
}
