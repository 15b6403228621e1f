using UnityEngine;

namespace Assets.Scripts.Match.Football
{
    /// <summary>
    /// Football turns: the palisades in front of both goals rise when play starts and after a goal.
    /// </summary>
    public class FootballRoundTurnManager : RoundTurnManager
    {
        public Palisade PalisadePlayer;
        public Palisade PalisadeOpponent;

        public void RaisePalisades()
        {
            PalisadePlayer.Raise();
            PalisadeOpponent.Raise();
        }

        public override void DoAfterGoal(GameObject goal)
        {
            base.DoAfterGoal(goal);
            RaisePalisades();
        }
    }
}
