using Assets.Scripts.Core.Dough.Rewarding;
using Assets.Scripts.Core.Dough.View;
using UnityEngine;

namespace Assets.Scripts.Graphic.Offers
{
    /// <summary>
    /// Shows one reward of a bundle (currency icon and amount).
    /// </summary>
    public class OfferItem : MonoBehaviour
    {
        public CurrencyDisplay Display;

        public void InitializeItem(Reward reward)
        {
            Display.SetCurrency(reward.CurrencyAmount);
        }
    }
}
