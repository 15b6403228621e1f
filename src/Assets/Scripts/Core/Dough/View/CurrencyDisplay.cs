/*
 * Keeps the amount it was last given and writes its value, without the currency id, into
 * AmountText.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Core.Dough.View
{
	/// <summary>
	/// Shows a currency amount in its text.
	/// </summary>
	public class CurrencyDisplay : MonoBehaviour
	{
		public TMP_Text AmountText;

		public CurrencyAmount Amount { get; private set; }

		public void SetCurrency(CurrencyID id, long value)
		{
			SetCurrency(new CurrencyAmount(id, value));
		}

		public void SetCurrency(CurrencyAmount amount)
		{
			// Amount is stored even without a text, so AfterLevelVideoReward can still read and
			// double it.
			Amount = amount;
			if (AmountText)
				AmountText.text = amount.Value.ToString();
		}
	}
}
