using System;
using Assets.Scripts.Objects.LeveledCards.Presets;

namespace Assets.Scripts.Data
{
	[Serializable]
	public class ApplicationDataModel
	{
		public bool DamageOnPlayers;
		public int FormationID;
		public int[] boughtFormations = new int[0];
		public int AppOpenCount;
		public int SpecialOfferLastShown;
		public bool DailyRewNotifEnabled = true;
		public bool FreeChestNotifEnabled = true;
		public bool ChestOpeningNotifEnabled = true;
		public long DailyRewardOpenedTicks;
	}

	/// <summary>
	/// Values the game gets rather than records; not saved.
	/// </summary>
	[Serializable]
	public class ApplicationDataLoadedModel
	{
		public int NumMatchesBeforeShowDouble = 3;
	}

	[Serializable]
	public class StatsDataModel
	{
		public int MatchesPlayedTotal;
	}

	[Serializable]
	public class HintsDataModel
	{
		public bool SoftCheckAllTutorialsPlayed;
	}

	/// <summary>
	/// The card in each of the four team slots.
	/// </summary>
	[Serializable]
	public class MultiplayerGlobalDataModel
	{
		public CardID Slot1ID;
		public CardID Slot2ID;
		public CardID Slot3ID;
		public CardID Slot4ID;
	}
}
