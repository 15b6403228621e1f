using System.Collections.Generic;
using DorlaVia.Server.Playfab;
using DorlaVia.Utils;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Assets.Scripts.Core.Dough
{
	/// <summary>
	/// The player's currency balances (filled by PlayfabManager at login) and the local bundle
	/// contents. On the server coins are the virtual currency "CO" and diamonds "DI".
	/// </summary>
	public class Currency : Singleton<Currency>
	{
		public List<BundleInfo> Bundles = new List<BundleInfo>();

		readonly Dictionary<CurrencyID, long> _balances = new Dictionary<CurrencyID, long>();

		public long Coins
		{
			get { return GetBalance(CurrencyID.Coins); }
		}

		public long Diamonds
		{
			get { return GetBalance(CurrencyID.Diamonds); }
		}

		/// <summary>
		/// The virtual currency code of the id on the server: "CO", "DI", else the id's name.
		/// </summary>
		public static string ServerCode(CurrencyID id)
		{
			return id == CurrencyID.Coins ? "CO" : id == CurrencyID.Diamonds ? "DI" : id.ToString();
		}

		public long GetBalance(CurrencyID id)
		{
			long value;
			return _balances.TryGetValue(id, out value) ? value : 0;
		}

		public void SetBalance(CurrencyID id, long value)
		{
			_balances[id] = value;
		}

		public bool HasEnoughCurrency(CurrencyID id, long amount)
		{
			return GetBalance(id) >= amount;
		}

		/// <summary>
		/// Subtracts on the server; when that succeeds the local balance takes the server's and
		/// PlayfabManager.SignalOnCurrencySubtract fires.
		/// </summary>
		public void SpendCurrency(CurrencyAmount amount)
		{
			var request = new SubtractUserVirtualCurrencyRequest { VirtualCurrency = ServerCode(amount.ID), Amount = (int)amount.Value };
			PlayFabClientAPI.SubtractUserVirtualCurrency(request, result =>
			{
				SetBalance(amount.ID, result.Balance);
				PlayfabManager.Instance.SignalOnCurrencySubtract.Dispatch();
			}, error => Debug.LogError("Currency subtract failed: " + error.GenerateErrorReport()));
		}

		/// <summary>
		/// Subtracts locally only, mirroring a change the server already made.
		/// </summary>
		public void SpendCurrencyLocal(CurrencyAmount amount)
		{
			SpendCurrencyLocal(amount.ID, amount.Value);
		}

		public void SpendCurrencyLocal(CurrencyID id, long amount)
		{
			SetBalance(id, GetBalance(id) - amount);
		}

		/// <summary>
		/// The local bundle with the id; an empty bundle when none is set.
		/// </summary>
		public BundleInfo GetBundleInfo(string bundleId)
		{
			return Bundles.Find(b => b.ID == bundleId) ?? new BundleInfo { ID = bundleId };
		}
	}
}
