using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Match.TeamController
{
    /// <summary>
    /// One team's heroes, master order; moves them into a formation.
    /// </summary>
    public class PlayerTeamController : MonoBehaviour
    {
        public readonly List<BaseHeroController> Heroes = new List<BaseHeroController>();

        /// <summary>
        /// Stops the heroes and moves them over time to the formation's positions, on the own side
        /// when own, else on the mirrored opponent side.
        /// </summary>
        public IEnumerator ChangeFormation(int formationId, float time, bool own)
        {
            int count = Heroes.Count;
            Vector3[] from = new Vector3[count];
            Vector3[] to = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                Heroes[i].RBody.velocity = Vector3.zero;
                from[i] = Heroes[i].transform.position;
                to[i] = FormationManager.Instance.GetPositionInFormation(formationId, i, own, count);
            }

            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                for (int i = 0; i < count; i++)
                {
                    Heroes[i].transform.position = Vector3.Lerp(from[i], to[i], t / time);
                }
                yield return null;
            }

            for (int i = 0; i < count; i++)
            {
                Heroes[i].transform.position = to[i];
            }
        }
    }
}
