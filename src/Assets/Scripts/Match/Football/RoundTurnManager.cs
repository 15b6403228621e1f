using Assets.Scripts.Match.Events;
using UnityEngine;

namespace Assets.Scripts.Match.Football
{
    /// <summary>
    /// Whether this client has the turn, and the turn change after a shot or a goal.
    /// </summary>
    public class RoundTurnManager : MonoBehaviour
    {
        private const float FormationChangeTime = 1f;

        public bool IsMyTurn;

        /// <summary>
        /// Resets the formations, tells the other client (AfterGoal) and passes the turn.
        /// </summary>
        public virtual void DoAfterGoal(GameObject goal)
        {
            FootballGlobalGameManager ggm = (FootballGlobalGameManager)GlobalGameManager.Instance;
            ggm.PostGoalFormation();
            if (ggm.IsPvPMatch())
            {
                PhotonNetwork.RaiseEvent((byte)EEventType.AfterGoal, null, true, RaiseEventOptions.Default);
            }

            ggm.ChangingFormation = true;
            EndTurn();
        }

        /// <summary>
        /// Passes the turn and forgets the handled goal; a formation reset in progress ends after
        /// the formation change time.
        /// </summary>
        public void EndTurn()
        {
            IsMyTurn = !IsMyTurn;
            FootballGlobalGameManager.goalHappened = false;
            if (GlobalGameManager.Instance.ChangingFormation)
            {
                Invoke(nameof(FormationChanged), FormationChangeTime);
            }
        }

        private void FormationChanged()
        {
            GlobalGameManager.Instance.ChangingFormation = false;
        }
    }
}
