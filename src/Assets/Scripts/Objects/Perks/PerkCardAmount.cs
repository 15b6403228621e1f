/*
 * A perk id with a number of cards, serializable like CardAmount.
 */
using System;

namespace Assets.Scripts.Objects.Perks
{
	[Serializable]
	public class PerkCardAmount
	{
		public PerkID PerkID;
		public int Value;

		public PerkCardAmount(PerkID id, int value)
		{
			PerkID = id;
			Value = value;
		}
	}
}
