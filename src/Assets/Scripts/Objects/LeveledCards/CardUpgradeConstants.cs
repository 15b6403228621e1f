using System;
using Assets.Scripts.Data.Cards;
using Assets.Scripts.Objects.LeveledCards.Presets;

namespace Assets.Scripts.Objects.LeveledCards
{
	/// <summary>
	/// Card economy tables, indexed by PlayerRarityTag (Common, Rare, Epic, Legendary).
	/// </summary>
	public static class CardUpgradeConstants
	{
		static readonly int[] TradeCardPrices = { 10, 5, 2, 1 };
		static readonly long[] TradePrices = { 100, 250, 500, 1000 };
		static readonly int[] RetryPrices = { 5, 10, 20, 40 };
		// Damage by card level; index 0 is a card not owned (or an empty slot).
		static readonly float[] DamageByLevel = { 0f, 10f, 11f, 12f, 13.5f, 15f, 17f, 19f, 21.5f, 24f, 27f };
		// Copies needed to upgrade from level i + 1; a card above these levels is at its max level.
		static readonly int[] CardsToUpgrade = { 2, 4, 10, 20, 50, 100, 200, 400, 800 };

		/// <summary>
		/// Copies needed to upgrade from the level; 0 at the max level.
		/// </summary>
		public static int GetCardsToUpgrade(int level)
		{
			return level > CardsToUpgrade.Length ? 0 : CardsToUpgrade[level - 1];
		}

		public static int GetTradeCardPrice(PlayerRarityTag rarity)
		{
			return TradeCardPrices[(int)rarity];
		}

		public static long GetTradePrice(PlayerRarityTag rarity)
		{
			return TradePrices[(int)rarity];
		}

		public static int GetRetryPrice(PlayerRarityTag rarity)
		{
			return RetryPrices[(int)rarity];
		}

		public static bool IsReadyToTrade(Card card)
		{
			return card.Data.NumOfCardsOwned >= GetTradeCardPrice(card.Definition.RarityTag);
		}

		public static bool IsReadyToTrade10(Card card)
		{
			return card.Data.NumOfCardsOwned >= 10 * GetTradeCardPrice(card.Definition.RarityTag);
		}

		public static FighterLevelStats GetFighterLevelStats(CardID id)
		{
			var data = CardData.GetCachedCardData(id);
			int level = data.Owned ? Math.Min(data.Level, DamageByLevel.Length - 1) : 0;
			return new FighterLevelStats { Damage = DamageByLevel[level] };
		}
	}

	public class FighterLevelStats
	{
		public float Damage;
	}
}
