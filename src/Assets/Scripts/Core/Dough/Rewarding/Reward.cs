/*
 * One item of a RewardPack's Rewards: a currency amount.
 */
using System;

namespace Assets.Scripts.Core.Dough.Rewarding
{
    [Serializable]
    public class Reward
    {
        public CurrencyAmount CurrencyAmount;
    }
}
