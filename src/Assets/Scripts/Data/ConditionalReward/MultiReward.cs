using System.Collections.Generic;
using Assets.Scripts.Core.Dough;
using UnityEngine;

namespace Assets.Scripts.Data.ConditionalReward
{
	/// <summary>
	/// A reward asset of several currency amounts; a notification without one has none (null).
	/// </summary>
	public class MultiReward : ScriptableObject
	{
		public List<CurrencyAmount> Currencies = new List<CurrencyAmount>();
	}
}
