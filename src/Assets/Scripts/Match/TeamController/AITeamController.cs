using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Match.TeamController
{
    /// <summary>
    /// The computer's team, on the opponent side; target is what it plays at.
    /// </summary>
    public class AITeamController : PlayerTeamController
    {
        public GameObject target;

        public IEnumerator ChangeFormation(int formationId, float time)
        {
            return ChangeFormation(formationId, time, false);
        }
    }
}
