using TMPro;
using UnityEngine;

namespace Assets.Scripts.Match
{
    /// <summary>
    /// The opponent's bar of the match screen.
    /// </summary>
    public class OpponentCardsBarView : MonoBehaviour
    {
        public TMP_Text CrownsText;

        /// <summary>
        /// Shows the number as the opponent's crowns, or hides it when show is false.
        /// </summary>
        public void SetCrowns(int crowns, bool show)
        {
            CrownsText.text = crowns.ToString();
            CrownsText.gameObject.SetActive(show);
        }
    }
}
