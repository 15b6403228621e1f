using Assets.Scripts.Core.Dough.View;
using strange.extensions.signal.impl;
using UnityEngine;

namespace Assets.Scripts.Graphic
{
    /// <summary>
    /// A gift of coins (CurrencyDisplay) won by watching a video; the won coins come out as a copy
    /// of CurrencyDisplay's object, dispatched through OnRewardCardSpawned.
    /// </summary>
    public class RewardVideoGiftCard : VideoRewardBehaviour
    {
        public CurrencyDisplay CurrencyDisplay;
        public Signal<GameObject> OnRewardCardSpawned = new Signal<GameObject>();

        protected override void OnRewarded()
        {
            GameObject coins = Instantiate(CurrencyDisplay.gameObject, transform.parent);
            OnRewardCardSpawned.Dispatch(coins);
        }
    }
}
