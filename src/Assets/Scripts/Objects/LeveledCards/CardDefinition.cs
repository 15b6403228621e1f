using System;
using Assets.Scripts.Objects.LeveledCards.Presets;
using I2.Loc;

namespace Assets.Scripts.Objects.LeveledCards
{
	[Serializable]
	public class CardDefinition
	{
		public CardID CardID;
		public PlayerRarityTag RarityTag;
		public int AvailableFromArena;

		/// <summary>
		/// The translation of the term "Cards/&lt;CardID&gt;", else the id's name.
		/// </summary>
		public string GetLocalizedName()
		{
			return LocalizationManager.GetTranslation("Cards/" + CardID) ?? CardID.ToString();
		}
	}
}
