using System.Collections.Generic;
using Assets.Scripts.Data.Cards;
using Assets.Scripts.Objects.LeveledCards.Presets;

namespace Assets.Scripts.Objects.LeveledCards
{
	public static class CardUtils
	{
		/// <summary>
		/// Owned cards of the rarity, in presets order.
		/// </summary>
		public static List<CardID> GetCardOwnedWithRarity(PlayerRarityTag rarity)
		{
			var ids = new List<CardID>();
			foreach (var card in LeveledCardPresets.Instance.Cards)
				if (card.RarityTag == rarity && CardData.GetCachedCardData(card.CardID).Owned)
					ids.Add(card.CardID);
			return ids;
		}

		/// <summary>
		/// Adds the copies to the player's cards; a card not owned yet is unlocked at level 1
		/// and, with markNew, flagged new.
		/// </summary>
		public static void UnlockAndAddCards(List<CardAmount> cards, bool markNew)
		{
			foreach (var amount in cards)
			{
				var data = CardData.GetCachedCardData(amount.CardID);
				if (!data.Owned)
				{
					data.Owned = true;
					data.Level = 1;
					data.IsNew = markNew;
				}
				data.NumOfCardsOwned += amount.Value;
			}
		}
	}
}
