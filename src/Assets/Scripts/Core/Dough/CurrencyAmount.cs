/*
 * Pairs a currency id with an amount, which Currency spends and displays show.
 */
using System;

namespace Assets.Scripts.Core.Dough
{
	[Serializable]
	public class CurrencyAmount
	{
		public CurrencyID ID;
		public long Value;

		public CurrencyAmount(CurrencyID id, long value)
		{
			ID = id;
			Value = value;
		}
	}
}
