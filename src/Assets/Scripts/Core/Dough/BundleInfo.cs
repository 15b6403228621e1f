using System;
using System.Collections.Generic;

namespace Assets.Scripts.Core.Dough
{
	/// <summary>
	/// The local contents of a purchasable bundle.
	/// </summary>
	[Serializable]
	public class BundleInfo
	{
		public string ID;
		public List<CurrencyAmount> ContentCurrencies = new List<CurrencyAmount>();
	}
}
