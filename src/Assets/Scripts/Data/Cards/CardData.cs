using System;
using System.Collections.Generic;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Newtonsoft.Json;

namespace Assets.Scripts.Data.Cards
{
	/// <summary>
	/// The player's state of one card. Every card has one cached entry; cards missing from the
	/// collection read as not owned.
	/// </summary>
	public class CardData
	{
		/// <summary>
		/// Raised when a card's "new" state is cancelled.
		/// </summary>
		public static event Action<CardData> OnNewStateCancle;

		static readonly Dictionary<CardID, CardData> Cache = new Dictionary<CardID, CardData>();

		public CardID ID;
		public bool Owned;
		public int Level = 1;
		public int NumOfCardsOwned;
		public bool IsNew;

		public static CardData GetCachedCardData(CardID id)
		{
			CardData data;
			if (!Cache.TryGetValue(id, out data))
				Cache[id] = data = new CardData { ID = id };
			return data;
		}

		public void CancelNewState()
		{
			if (!IsNew)
				return;
			IsNew = false;
			if (OnNewStateCancle != null)
				OnNewStateCancle(this);
		}

		/// <summary>
		/// Replaces the cache with the collection JSON of the account, e.g.
		/// {"Wizzard": {"Level": 2, "NumOfCardsOwned": 12}}; every listed card is owned.
		/// </summary>
		public static void LoadCollection(string json)
		{
			Cache.Clear();
			if (string.IsNullOrEmpty(json))
				return;
			foreach (var pair in JsonConvert.DeserializeObject<Dictionary<CardID, CardData>>(json))
			{
				pair.Value.ID = pair.Key;
				pair.Value.Owned = true;
				Cache[pair.Key] = pair.Value;
			}
		}
	}
}
