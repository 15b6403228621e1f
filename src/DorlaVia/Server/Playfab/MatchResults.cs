namespace DorlaVia.Server.Playfab
{
    /// <summary>
    /// Crowns of the last match, seen from the local player (the winner's when won).
    /// </summary>
    public class MatchResults
    {
        public readonly bool Won;
        public readonly int OrigOwnPts;
        public readonly int OwnPts;

        public MatchResults(int origLoserPts, int origWinnerPts, int loserPts, int winnerPts, bool won)
        {
            Won = won;
            OrigOwnPts = won ? origWinnerPts : origLoserPts;
            OwnPts = won ? winnerPts : loserPts;
        }
    }
}
