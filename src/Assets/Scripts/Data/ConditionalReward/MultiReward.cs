using System;
using System.Collections.Generic;
using Assets.Scripts.Core.Dough;

namespace Assets.Scripts.Data.ConditionalReward
{
	/// <summary>
	/// A reward of several currency amounts.
	/// </summary>
	[Serializable]
	public class MultiReward
	{
		public List<CurrencyAmount> Currencies = new List<CurrencyAmount>();
	}
}
