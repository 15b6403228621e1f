using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.WindowsV2.ShopWindow;

namespace Assets.Scripts.Windows.Extensions
{
    /// <summary>
    /// Game-wide window shortcuts (Game.WindowExt) over the WindowManager, and the overlay state
    /// the focused window asks for.
    /// </summary>
    public class WindowExtensions
    {
        public CurrencyID[] CurrentOverlayCurrencies { get; private set; }

        public bool PiggyShown { get; private set; }

        /// <summary>
        /// Opens the shop on the root, on the given tab.
        /// </summary>
        public void ShowShop(ShopWindowController.Tab tab)
        {
            WindowManager.Instance.OpenWindow(WindowID.ShopWindow, null, tab);
        }

        public void SetWindowCurrencies(CurrencyID[] currencies)
        {
            CurrentOverlayCurrencies = currencies;
        }

        public void SetPiggyShowState(bool show)
        {
            PiggyShown = show;
        }

        public void SetLoadingPopUpActive(bool active)
        {
            WindowManager.Instance.SetLoadingPopUpActive(active);
        }
    }
}
