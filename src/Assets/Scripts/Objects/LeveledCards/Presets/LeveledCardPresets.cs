using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data.Cards;
using DorlaVia.Utils;
using UnityEngine;

namespace Assets.Scripts.Objects.LeveledCards.Presets
{
	/// <summary>
	/// Every card of the game, as set on the component. A trade wins a card of the traded
	/// rarity that the player does not own yet.
	/// </summary>
	public class LeveledCardPresets : Singleton<LeveledCardPresets>
	{
		public List<CardDefinition> Cards = new List<CardDefinition>();

		public List<CardID> GetAllAvailableCardIDs()
		{
			return Cards.Select(c => c.CardID).ToList();
		}

		public List<CardDefinition> GetPossibleCardsFromTrade(PlayerRarityTag rarity)
		{
			return Cards.FindAll(c => c.RarityTag == rarity && !CardData.GetCachedCardData(c.CardID).Owned);
		}

		/// <summary>
		/// CardID.Undefined when there is nothing to win.
		/// </summary>
		public CardID GetRandomCardForTradeAtRarity(PlayerRarityTag rarity)
		{
			var cards = GetPossibleCardsFromTrade(rarity);
			return cards.Count == 0 ? CardID.Undefined : cards[Random.Range(0, cards.Count)].CardID;
		}
	}
}
