using Assets.Scripts.Core.Dough.View;

namespace Assets.Scripts.Graphic
{
    /// <summary>
    /// The video that doubles the coins shown in CurrencyDisplay.
    /// </summary>
    public class AfterLevelVideoReward : VideoRewardBehaviour
    {
        public CurrencyDisplay CurrencyDisplay;

        protected override void OnRewarded()
        {
            CurrencyDisplay.SetCurrency(CurrencyDisplay.Amount.ID, CurrencyDisplay.Amount.Value * 2);
        }
    }
}
