using Assets.Scripts.Data.Cards;
using Assets.Scripts.Objects.LeveledCards.Presets;

namespace Assets.Scripts.Objects.LeveledCards
{
	/// <summary>
	/// A card of the presets joined with the player's cached state of it.
	/// </summary>
	public class Card
	{
		public CardID CardID;
		public CardDefinition Definition;

		public CardData Data
		{
			get { return CardData.GetCachedCardData(CardID); }
		}

		/// <summary>
		/// Null when the presets do not define the card.
		/// </summary>
		public static Card GetCachedCard(CardID id)
		{
			var definition = LeveledCardPresets.Instance.Cards.Find(c => c.CardID == id);
			return definition == null ? null : new Card { CardID = id, Definition = definition };
		}
	}
}
