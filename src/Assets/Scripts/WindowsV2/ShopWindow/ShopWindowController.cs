using Assets.Scripts.Core.View.Window;

namespace Assets.Scripts.WindowsV2.ShopWindow
{
    /// <summary>
    /// The shop window; it opens on the tab given as its context.
    /// </summary>
    public class ShopWindowController : BaseWindowController
    {
        public enum Tab
        {
            Coins,
            Diamonds,
            Chests,
            Offers
        }
    }
}
