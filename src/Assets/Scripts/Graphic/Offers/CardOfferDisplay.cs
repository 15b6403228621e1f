using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Playfab.ServerSpecialOfferManager;
using Assets.Scripts.WindowsV2;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Graphic.Offers
{
    /// <summary>
    /// Shows a card offer: the offered card and how many copies it gives.
    /// </summary>
    public class CardOfferDisplay : MonoBehaviour
    {
        public HeroCardController Card;
        public TextMeshProUGUI AmountText;

        public void SetOffer(ServerSpecialOffer offer, SpecialOfferWindowController window, int index)
        {
            Card.LinkCard(offer.CardContent);
            if (AmountText != null)
            {
                AmountText.text = "x" + offer.CardAmount;
            }
        }
    }
}
