using Assets.Scripts.Match;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// The coming match: its type, whether the opponent is a Photon player, and what is known of
    /// the opponent (filled by PhotonPlayfab.LoadOpponentHeroes).
    /// </summary>
    public static class MultiplayerData
    {
        public static MatchType MatchType = MatchType.Multiplayer;
        public static bool PvP;
        public static OpponentData CurrentOpponent = new OpponentData();
        public static int OpponentFormationID;
    }

    public class OpponentData
    {
        public int DMPoints;
    }
}
