/*
 * Base for windows that, once focused and fully opened, set the shared currency overlay to their
 * listed currencies and toggle the piggy indicator.
 */
using Assets.Scripts.Core.View.Window;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core.Dough;
using static Assets.Scripts.Core.Game;
using UnityEngine;

namespace Assets.Scripts.WindowsV2
{
	public abstract class WindowControllerExtended: BaseWindowController
	{
		[Header("Currency Overlay")]
		public CurrencyID[] OverlayCurrencies;
		public bool ShowPiggy;

		protected internal override void OnWindowStateChange()
		{
			base.OnWindowStateChange();
			// Both conditions are needed, so a window opened behind another leaves the overlay as
			// it is.
			if (HasFocus && State == WindowDetail.WindowState.Opened)
			{
				WindowExt.SetWindowCurrencies(OverlayCurrencies);
				WindowExt.SetPiggyShowState(ShowPiggy);
			}
		}
	}
}
