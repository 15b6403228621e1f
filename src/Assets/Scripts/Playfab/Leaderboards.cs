/*
 * Caches leaderboards by type, so every caller asking for the same type shares one Leaderboard
 * object.
 */
using System.Collections.Generic;
using Assets.Scripts.Windows.Leaderboard;
using DorlaVia.Utils;

namespace Assets.Scripts.Playfab
{
    /// <summary>
    /// Holds one Leaderboard per LeaderboardType, made on first request.
    /// </summary>
    public class Leaderboards : Singleton<Leaderboards>
    {
        private readonly Dictionary<LeaderboardType, Leaderboard> _leaderboards = new Dictionary<LeaderboardType, Leaderboard>();

        public Leaderboard GetLeaderboard(LeaderboardType type)
        {
            Leaderboard leaderboard;
            // A type asked for the first time gets a new Leaderboard, stored so later calls return
            // that same instance.
            if (!_leaderboards.TryGetValue(type, out leaderboard))
            {
                leaderboard = new Leaderboard(type);
                _leaderboards[type] = leaderboard;
            }
            return leaderboard;
        }
    }
}
