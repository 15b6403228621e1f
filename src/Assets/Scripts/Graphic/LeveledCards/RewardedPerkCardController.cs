using Assets.Scripts.Objects.Perks;
using I2.Loc;
using TMPro;

namespace Assets.Scripts.Graphic.LeveledCards
{
    /// <summary>
    /// A won perk card: the perk's name (term "Perks/&lt;PerkID&gt;") and the number won; the video
    /// doubles that number.
    /// </summary>
    public class RewardedPerkCardController : VideoRewardBehaviour
    {
        public Localize NameText;
        public TextMeshProUGUI AmountText;

        private int _numOfCards;

        public void LinkCard(PerkID id)
        {
            if (NameText != null)
            {
                NameText.SetTerm("Perks/" + id);
            }
        }

        public void SetNumOfRewardedCards(int numOfCards)
        {
            _numOfCards = numOfCards;
            AmountText.text = "x" + numOfCards;
        }

        protected override void OnRewarded()
        {
            SetNumOfRewardedCards(_numOfCards * 2);
        }
    }
}
