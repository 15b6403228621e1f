using UnityEngine;

namespace Assets.Scripts.Match.Football
{
    /// <summary>
    /// Marks a goal of the pitch; its tag (playerGoalTrigger / player2GoalTrigger) tells which goal it is.
    /// </summary>
    public class GoalController : MonoBehaviour
    {
    }
}
