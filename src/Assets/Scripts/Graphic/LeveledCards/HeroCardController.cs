/*
 * Links the view to a card id and fills the optional name and level texts from the cached card.
 * For an unknown card the id is still stored, but the texts stay unchanged.
 */
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Graphic.LeveledCards
{
    /// <summary>
    /// Shows one card: its localized name and the player's level of it.
    /// </summary>
    public class HeroCardController : MonoBehaviour
    {
        public TextMeshProUGUI NameText;
        public TextMeshProUGUI LevelText;

        public CardID LinkedCardID { get; private set; }

        public virtual void LinkCard(CardID id)
        {
            // The id is set before the lookup, so LinkedCardID holds the id even when no card is
            // found.
            LinkedCardID = id;
            Card card = Card.GetCachedCard(id);
            if (card == null)
            {
                return;
            }
            if (NameText != null)
            {
                NameText.text = card.Definition.GetLocalizedName();
            }
            if (LevelText != null)
            {
                // An unowned card shows an empty level instead of a number.
                LevelText.text = card.Data.Owned ? card.Data.Level.ToString() : string.Empty;
            }
        }
    }
}
