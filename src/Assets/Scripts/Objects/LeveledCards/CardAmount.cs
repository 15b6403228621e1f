/*
 * A card id with a count of copies; UnlockAndAddCards adds Value to the card's owned copies.
 */
using System;
using Assets.Scripts.Objects.LeveledCards.Presets;

namespace Assets.Scripts.Objects.LeveledCards
{
	[Serializable]
	public class CardAmount
	{
		public CardID CardID;
		public int Value;

		public CardAmount(CardID id, int value)
		{
			CardID = id;
			Value = value;
		}
	}
}
