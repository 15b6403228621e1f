using System;
using Assets.Scripts.Core.View.Screen;

namespace Assets.Scripts.Core.Dough.Rewarding
{
    /// <summary>
    /// A purchasable bundle of currency rewards, sold for a limited time under product ID.
    /// </summary>
    [Serializable]
    public class RewardPack
    {
        public enum RewardPackType
        {
            SpecialOffer,
            StarterPack
        }

        public string ID;
        public RewardPackType Type;
        public Reward[] Rewards;
        public int PercentDiscount;
        public int HourDuration;
        public ScreenID AfterPurchaseReturn = ScreenID.Undefined;
    }
}
