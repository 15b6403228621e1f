using Assets.Scripts.Data.Cards;
using Assets.Scripts.Objects.LeveledCards;
using TMPro;
using UnityEngine.UI;

namespace Assets.Scripts.Graphic.LeveledCards
{
    /// <summary>
    /// A won card: the card, the number won, and a bar of the copies owned against those its next upgrade needs.
    /// </summary>
    public class RewardedCardController : HeroCardController
    {
        public TextMeshProUGUI AmountText;
        public Image ProgressBar;

        public void SetNumOfRewardedCards(int numOfCards)
        {
            AmountText.text = "x" + numOfCards;
        }

        /// <summary>
        /// A card at its max level shows a full bar.
        /// </summary>
        public void SetProgressBar()
        {
            CardData data = CardData.GetCachedCardData(LinkedCardID);
            int level = data.Owned ? data.Level : 1;
            int need = CardUpgradeConstants.GetCardsToUpgrade(level);
            bool maxLevel = need == 0;
            ProgressBar.fillAmount = maxLevel ? 1f : UnityEngine.Mathf.Clamp01((float)data.NumOfCardsOwned / need);
        }
    }
}
