/*
 * Runs a window that shows one local special offer pack and a list of server-sent special offers
 * as tabs, and lets the player switch between them and buy one. PrepareToOpenWindow turns the open
 * context into an OfferWrapper and rebuilds the tab buttons, with the local offer first. It also
 * subscribes to the expiry timer of the local offer and of the first two server offers. Clicking a
 * tab maps its position back to an offer, fills the matching display and moves the countdown to
 * that offer's timer. An expiring timer removes its tab, or closes the window if it is the last
 * tab, unless a purchase has started. The subscribed signals are kept in fields so that hiding,
 * closing or a successful purchase can detach them.
 */
#region

using System;
using System.Collections.Generic;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Core.Dough.Rewarding;
using Assets.Scripts.Core.View.Screen;
using Assets.Scripts.Data;
using Assets.Scripts.Data.Offers;
using Assets.Scripts.Graphic.Offers;
using Assets.Scripts.Objects.Chests;
using Assets.Scripts.Playfab;
using Assets.Scripts.Playfab.ServerSpecialOfferManager;
using Assets.Scripts.Timers;
using Assets.Scripts.Utils.Analytics;
using Assets.Scripts.Utils.I2Utils;
using Assets.Scripts.Windows;
using GorillaU.Tilemap;
using I2.Loc;
using DorlaVia.Purchasing.TMPro;
using DorlaVia.Timer;
using DorlaVia.Utils;
using Assets.ExternalAssets.DorlaVia.View.Window;
using strange.extensions.signal.impl;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

#endregion

namespace Assets.Scripts.WindowsV2
{
    public class SpecialOfferWindowController : WindowControllerExtended
    {
        #region Public fields

        [Space(10)] public WindowPrefabLink SingleOfferWindowDef;

        /// <summary>
        /// FillRewards fills these from Rewards[0] and Rewards[1] of the local pack; a slot whose
        /// field is null is skipped before its reward is read.
        /// </summary>
        public OfferItem Item1;
        public OfferItem Item2;

        /// <summary>
        /// Event ID sent through SendGameEvent on every close path: the close button, timer expiry
        /// and successful validation.
        /// </summary>
        public static string SpecialOfferEventID = "SpecialOffer";

        public Localize Title;
        public TextMeshProUGUI TimeText;
        public TextMeshProUGUI PercentualDiscount;

        public Button CloseButton;
        public Button PurchaseButton;

        /// <summary>
        /// FillRewards points this button at the shown pack by setting ProductID to the pack ID and
        /// enables it; HideWindow disables it again.
        /// </summary>
        public PurchaseButtonTMP IAPPurchaseButton;

        /// <summary>
        /// Term sources for Title: SpecialOfferTerm is used for packs of type SpecialOffer and
        /// StarterPackTerm for every other pack type.
        /// </summary>
        public I2TermSelector StarterPackTerm;
        public I2TermSelector SpecialOfferTerm;

        public Transform OfferButtonsRoot;

        public OffersTabButton OfferButtonPrefab;

        /// <summary>
        /// Tab buttons in display order. When _offers.SpecialOffer is set, its tab is at index 0
        /// and the server offers follow in list order. OnOfferTabButtonClick and RemoveOffer depend
        /// on this to map a tab position back to its data.
        /// </summary>
        public List<OffersTabButton> OfferButtons;

        public GameObject SpecialOfferGO;

        public ChestOfferDisplay ChestOffer;

        public CardOfferDisplay CardOffer;

        #endregion

        #region Private fields

        /// <summary>
        /// Offers shown in the current window session. RemoveOffer removes tabs and their data
        /// together, so tab positions stay aligned with this wrapper.
        /// </summary>
        private OfferWrapper _offers;

        private int _currentOfferIndex;

        private OffersTabButton _currentButton;

        /// <summary>
        /// True from the purchase click until ShowWindow runs again or validation fails; while it
        /// is true, the expiry callbacks do nothing.
        /// </summary>
        private bool _purchaseMade;

        /// <summary>
        /// The local pack last set up by SetupSpecialOffer; its AfterPurchaseReturn screen is
        /// reported after a successful validation.
        /// </summary>
        private RewardPack _rewardPack;

        /// <summary>
        /// Countdown signal that currently drives TimeText. It is held so UpdateTimeCounter can be
        /// detached before another tab's timer is attached, which stops two timers from writing the
        /// same label.
        /// </summary>
        private Signal<double> _timeChangeSignal;

        /// <summary>
        /// State-change signals of the timers for server offers 0 and 1, stored at subscription
        /// time so they can be detached later.
        /// </summary>
        private Signal<TimerController.TimerState> _serverOffer1StateChangeSignal;
        private Signal<TimerController.TimerState> _serverOffer2StateChangeSignal;

        #endregion

        #region Public methods

        /// <summary>
        /// Only a successful validation closes the window and reports the after-purchase screen. A
        /// failure leaves the window open for another try, and expiring offers act again.
        /// </summary>
        public void OnValidationResult(Product product, bool successful, string errorMessage)
        {
            if (successful)
            {
                // Unlike the other close paths, this reports the return screen of the stored local
                // pack instead of ScreenID.Undefined.
                SendGameEvent(SpecialOfferEventID, enabled: true,
                    ScreenUtils.ToStringID(_rewardPack.AfterPurchaseReturn));

                CloseWindow();
                // Detaching here stops an expiry that fires after closing from sending a second
                // event or calling CloseWindow again.
                RemoveTimerListeners();
            }
            else
            {
                _purchaseMade = false;
            }
        }

        #endregion

        #region Windows management

        protected internal override void PrepareToOpenWindow(object context)
        {
            // Tabs from an earlier opening are destroyed and their callbacks detached first, so
            // reopening never stacks duplicate buttons.
            if (OfferButtons != null)
            {
                foreach (OffersTabButton button in OfferButtons)
                {
                    button.RemoveCallback();
                    Destroy(button.gameObject);
                }
                OfferButtons.Clear();
            }

            if (context != null)
            {
                // A bare RewardPack is wrapped with an empty server list, so the later code always
                // works on one OfferWrapper shape.
                if (context is RewardPack)
                {
                    _offers = new OfferWrapper((RewardPack) context, new List<ServerSpecialOffer>());
                }
                else if (context is OfferWrapper)
                {
                    _offers = (OfferWrapper) context;
                }
            }
            else
            {
                // With no context no tabs are built. The window only forces a running local offer
                // timer to expire and returns.
                if (OfferManager.Instance.RewardTimerRunning)
                {
                    OfferManager.SpecialOfferTimerRef.ExpireTimer();
                }

                return;
            }

            // Each tab's index argument is OfferButtons.Count - 1 right after Add, which equals
            // its position in the list.
            OfferButtons = new List<OffersTabButton>();

            if (_offers.SpecialOffer != null)
            {
                OffersTabButton instantiatedButton = Instantiate(OfferButtonPrefab,
                    OfferButtonsRoot);

                OfferButtons.Add(instantiatedButton);

                instantiatedButton.SetUpButton(OfferType.CoinsDiamonds, OfferButtons.Count - 1,
                    OnOfferTabButtonClick, ChestID.Undefined);

                // Only the local offer's timer state is watched here. Its countdown is attached
                // later, when the tab is selected.
                OfferManager.SpecialOfferTimerRef.SignalOnTimerStateChange.AddListener(OnSpecialOfferTimerStateChange);
            }

            if (_offers.ServerSpecialOffers != null)
            {
                // Counts the server offers in list order. Only positions 0 and 1 get a state
                // listener, through the two dedicated callbacks, so a third offer's expiry is not
                // observed here.
                int serverOfferIndex = 0;

                foreach (ServerSpecialOffer serverOffer in _offers.ServerSpecialOffers)
                {
                    TimerController serverOfferTimer =
                        PSLTimerManager.ServerSpecialOfferTimersRef.GetRunningTimerWithID(serverOffer.ID);

                    OffersTabButton instantiatedButton = Instantiate(OfferButtonPrefab,
                        OfferButtonsRoot);

                    OfferButtons.Add(instantiatedButton);

                    // Card and TailoredCard offers share the Cards tab type. Chest tabs also carry
                    // the chest contents.
                    if (serverOffer.Type == ServerSpecialOffer.ServerSpecialOfferType.Card ||
                        serverOffer.Type == ServerSpecialOffer.ServerSpecialOfferType.TailoredCard)
                    {
                        instantiatedButton.SetUpButton(OfferType.Cards, OfferButtons.Count - 1,
                            OnOfferTabButtonClick, ChestID.Undefined);
                    }
                    else if (serverOffer.Type == ServerSpecialOffer.ServerSpecialOfferType.Chest)
                    {
                        instantiatedButton.SetUpButton(OfferType.Chest, OfferButtons.Count - 1,
                            OnOfferTabButtonClick, serverOffer.ChestContent);
                    }

                    // An offer with no running timer still gets a tab, but it gets no expiry
                    // listener.
                    if (serverOfferTimer != null)
                    {
                        if (serverOfferIndex == 0)
                        {
                            serverOfferTimer.SignalOnTimerStateChange.AddListener(OnServerOffer1StateChange);
                            _serverOffer1StateChangeSignal = serverOfferTimer.SignalOnTimerStateChange;
                        }
                        else if (serverOfferIndex == 1)
                        {
                            serverOfferTimer.SignalOnTimerStateChange.AddListener(OnServerOffer2StateChange);
                            _serverOffer2StateChangeSignal = serverOfferTimer.SignalOnTimerStateChange;
                        }
                    }

                    serverOfferIndex++;
                }
            }

            // Selects the first tab to fill the window. At least one offer must be present by this
            // point.
            OnOfferTabButtonClick(OfferButtons[0]);
        }

        protected internal override void OnWindowOpened()
        {
            base.OnWindowOpened();
            // Stores the app-open count at which the offer was last shown and saves the data
            // immediately.
            GlobalData.ApplicationData.SpecialOfferLastShown = GlobalData.ApplicationData.AppOpenCount;
            GlobalData.ApplicationDS.Save();
            GlobalAnalytics.LogNewScreen(WindowID.SpecialOfferWindow.ToString(), PuppetScreenClass.Menu);
        }

        protected internal override void ShowWindow()
        {
            base.ShowWindow();

            // Each showing starts with no purchase in progress, so expiry handling is active
            // again.
            _purchaseMade = false;

            if (CloseButton != null)
            {
                CloseButton.onClick.AddListener(OnCloseClick);
            }
            if (PurchaseButton != null)
            {
                PurchaseButton.onClick.AddListener(OnPurchaseClick);
            }
        }

        protected internal override void HideWindow()
        {
            base.HideWindow();
            // Timer and button listeners are removed on every hide. The purchase buttons stay
            // disabled until FillRewards enables them for a local pack.
            RemoveTimerListeners();

            if (CloseButton != null)
            {
                CloseButton.onClick.RemoveListener(OnCloseClick);
            }
            if (PurchaseButton != null)
            {
                PurchaseButton.onClick.RemoveListener(OnPurchaseClick);
                PurchaseButton.interactable = false;
            }
            if (IAPPurchaseButton != null)
            {
                IAPPurchaseButton.enabled = false;
            }
        }

        private void FillRewards(RewardPack rewardPack)
        {
            if (rewardPack.Type == RewardPack.RewardPackType.SpecialOffer)
            {
                Title.SetTerm(SpecialOfferTerm.Term);
            }
            else
            {
                Title.SetTerm(StarterPackTerm.Term);
            }

            IAPPurchaseButton.ProductID = rewardPack.ID;
            IAPPurchaseButton.enabled = true;
            PurchaseButton.interactable = true;

            if (PercentualDiscount != null)
            {
                // For example, a PercentDiscount of 30 is shown as "-30%".
                PercentualDiscount.text = "-" + rewardPack.PercentDiscount + "%";
            }

            // Reading Rewards[0] and Rewards[1] requires the pack to hold at least two rewards
            // whenever Item1 and Item2 are assigned.
            if (Item1 != null && rewardPack.Rewards[0] != null)
            {
                Item1.InitializeItem(rewardPack.Rewards[0]);
            }
            if (Item2 != null && rewardPack.Rewards[1] != null)
            {
                Item2.InitializeItem(rewardPack.Rewards[1]);
            }
        }

        #endregion

        #region Timer callbacks

        private void OnSpecialOfferTimerStateChange(TimerController.TimerState newState)
        {
            switch (newState)
            {
                case TimerController.TimerState.Undefined:
                    break;
                case TimerController.TimerState.NotRunning:
                    break;
                // Expiry is ignored while a purchase is in progress. Otherwise the last remaining tab
                // closes the window and any other tab is removed on its own.
                case TimerController.TimerState.Expired:
                    if (_purchaseMade == false)
                    {
                        SendGameEvent(SpecialOfferEventID, enabled: true,
                            ScreenUtils.ToStringID(ScreenID.Undefined));

                        if (OfferButtons.Count == 1)
                        {
                            CloseWindow();
                            RemoveTimerListeners();
                        }
                        else
                        {
                            // RemoveOffer(false) keeps the default index -1, which selects the
                            // local-offer cleanup branch there.
                            RemoveOffer(false);
                        }
                    }
                    break;
                case TimerController.TimerState.Running:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("newState");
            }
        }

        private void OnServerOffer1StateChange(TimerController.TimerState newState)
        {
            switch (newState)
            {
                case TimerController.TimerState.Undefined:
                    break;
                case TimerController.TimerState.NotRunning:
                    break;
                case TimerController.TimerState.Expired:
                    if (_purchaseMade == false)
                    {
                        SendGameEvent(SpecialOfferEventID, enabled: true,
                            ScreenUtils.ToStringID(ScreenID.Undefined));

                        if (OfferButtons.Count == 1)
                        {
                            CloseWindow();
                            RemoveTimerListeners();
                        }
                        else
                        {
                            // Index 0 tells RemoveOffer to drop the first server tab, detach this
                            // callback and remove the first server offer's data.
                            RemoveOffer(true, 0);
                        }
                    }
                    break;
                case TimerController.TimerState.Running:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("newState");
            }
        }

        private void OnServerOffer2StateChange(TimerController.TimerState newState)
        {
            switch (newState)
            {
                case TimerController.TimerState.Undefined:
                    break;
                case TimerController.TimerState.NotRunning:
                    break;
                case TimerController.TimerState.Expired:
                    if (_purchaseMade == false)
                    {
                        SendGameEvent(SpecialOfferEventID, enabled: true,
                            ScreenUtils.ToStringID(ScreenID.Undefined));

                        if (OfferButtons.Count == 1)
                        {
                            CloseWindow();
                            RemoveTimerListeners();
                        }
                        else
                        {
                            // Index 1 refers to the second server offer as it was at subscription
                            // time. If the first has already been removed, RemoveOffer clamps the
                            // index down to 0.
                            RemoveOffer(true, 1);
                        }
                    }
                    break;
                case TimerController.TimerState.Running:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("newState");
            }
        }

        private void UpdateTimeCounter(double remainingTime)
        {
            // Called on every countdown tick of whichever timer _timeChangeSignal currently holds.
            TimeText.text = DateTimeHelper.TimeToStringHighest2(remainingTime);
        }

        #endregion

        #region Button callbacks

        private void OnCloseClick()
        {
            // Listeners are detached before closing so a timer that fires during the close cannot
            // act on the window.
            RemoveTimerListeners();
            CloseWindow();
            SendGameEvent(SpecialOfferEventID, enabled: true, ScreenUtils.ToStringID(ScreenID.Undefined));
        }

        private void OnPurchaseClick()
        {
            // This stops expiring timers from closing the window or removing tabs while a purchase
            // is in progress. ShowWindow and a failed purchase clear it again.
            _purchaseMade = true;
        }

        private void OnOfferTabButtonClick(OffersTabButton button)
        {
            _currentButton = button;
            // Maps the tab position to data. With a local offer, tab 0 is that offer and tab i is
            // server offer i - 1. For example, local plus two server offers gives tabs 0, 1 and 2,
            // and tab 2 shows ServerSpecialOffers[1]. Without a local offer, tab i is
            // ServerSpecialOffers[i].
            int currentOfferIndex = OfferButtons.IndexOf(button);
            _currentOfferIndex = currentOfferIndex;

            if (_offers.SpecialOffer != null)
            {
                if (currentOfferIndex == 0)
                {
                    SetupSpecialOffer(_offers.SpecialOffer);
                }
                else
                {
                    SetupServerOffer(_offers.ServerSpecialOffers[currentOfferIndex - 1],
                        currentOfferIndex - 1);
                }
            }
            else
            {
                SetupServerOffer(_offers.ServerSpecialOffers[currentOfferIndex], currentOfferIndex);
            }

            SetOfferTabButtonActive(OfferButtons[currentOfferIndex]);
        }

        #endregion

        #region Windows management code

        private void SetOfferTabButtonActive(OffersTabButton button)
        {
            // Clears the highlight on every tab first, so exactly one tab is highlighted
            // afterward.
            foreach (OffersTabButton offerButton in OfferButtons)
            {
                offerButton.SetBgActive(false);
            }

            button.SetBgActive(true);
        }

        private void SetupSpecialOffer(RewardPack rewardPack)
        {
            // All three displays are hidden first, so only the display for the selected offer type
            // is visible.
            if (ChestOffer)
            {
                ChestOffer.gameObject.SetActive(false);
            }
            if (CardOffer)
            {
                CardOffer.gameObject.SetActive(false);
            }
            if (SpecialOfferGO)
            {
                SpecialOfferGO.SetActive(true);
            }

            // The local bundle definition is looked up by the pack ID. A difference in currency
            // counts is only logged, and the matching below still runs.
            BundleInfo bundleInfo = Currency.Instance.GetBundleInfo(rewardPack.ID);
            if (rewardPack.Rewards.Length != bundleInfo.ContentCurrencies.Count)
            {
                Debug.LogError($"Bundle have on local less different count currencies tehen on server. Bundle {rewardPack.ID}");
            }

            // Each reward whose currency ID appears in the bundle takes the bundle's amount.
            // Rewards with no match keep their own value. This changes the shared RewardPack in
            // place.
            for (int i = 0; i < rewardPack.Rewards.Length; i++)
            {
                CurrencyAmount newLocalCurrency = bundleInfo.ContentCurrencies.Find(x => x.ID == rewardPack.Rewards[i].CurrencyAmount.ID);
                if (newLocalCurrency != null)
                {
                    rewardPack.Rewards[i].CurrencyAmount.Value = newLocalCurrency.Value;
                }
            }

            
            // The local offer's timer is started with the pack's hour duration only if it is not
            // already running, so switching tabs does not restart the countdown.
            if (OfferManager.Instance.RewardTimerRunning == false)
            {
                OfferManager.SpecialOfferTimerRef.RunTimer(rewardPack.HourDuration, rewardPack.ID);
            }

            _rewardPack = rewardPack;

            FillRewards(rewardPack);

            if (_timeChangeSignal != null)
            {
                _timeChangeSignal.RemoveListener(UpdateTimeCounter);
            }

            // Moves the countdown label to the local offer timer after the previous tab's listener
            // has been removed.
            OfferManager.SpecialOfferTimerRef.SignalOnTimeChange.AddListener(UpdateTimeCounter);
            _timeChangeSignal = OfferManager.SpecialOfferTimerRef.SignalOnTimeChange;
        }

        private void SetupServerOffer(ServerSpecialOffer serverOffer, int index)
        {
            if (ChestOffer)
            {
                ChestOffer.gameObject.SetActive(false);
            }
            if (CardOffer)
            {
                CardOffer.gameObject.SetActive(false);
            }
            if (SpecialOfferGO)
            {
                SpecialOfferGO.SetActive(false);
            }

            // Chest and card offers each fill their own display with this controller and the
            // offer's server index. Any other type leaves all three displays hidden.
            if (serverOffer.Type == ServerSpecialOffer.ServerSpecialOfferType.Chest)
            {
                ChestOffer.SetOffer(serverOffer, this, index);
                if (ChestOffer)
                {
                    ChestOffer.gameObject.SetActive(true);
                }
            }
            else if (serverOffer.Type == ServerSpecialOffer.ServerSpecialOfferType.Card ||
                     serverOffer.Type == ServerSpecialOffer.ServerSpecialOfferType.TailoredCard)
            {
                CardOffer.SetOffer(serverOffer, this, index);
                if (CardOffer)
                {
                    CardOffer.gameObject.SetActive(true);
                }
            }

            if (_timeChangeSignal != null)
            {
                // The previous countdown listener is removed even when this offer has no running
                // timer. In that case TimeText stops updating and keeps its last text.
                _timeChangeSignal.RemoveListener(UpdateTimeCounter);
            }

            TimerController serverOfferTimer =
                PSLTimerManager.ServerSpecialOfferTimersRef.GetRunningTimerWithID(serverOffer.ID);
            if (serverOfferTimer != null)
            {
                serverOfferTimer.SignalOnTimeChange.AddListener(UpdateTimeCounter);
                _timeChangeSignal = serverOfferTimer.SignalOnTimeChange;
            }
        }

        private void RemoveTimerListeners()
        {
            if (_timeChangeSignal != null)
            {
                _timeChangeSignal.RemoveListener(UpdateTimeCounter);
            }

            // The local timer listener is removed only while a local offer is still held; after
            // RemoveOffer clears SpecialOffer it has already been removed there.
            if (_offers != null && _offers.SpecialOffer != null)
            {
                OfferManager.SpecialOfferTimerRef.SignalOnTimerStateChange.RemoveListener(
                    OnSpecialOfferTimerStateChange);
            }

            if (_serverOffer1StateChangeSignal != null)
            {
                _serverOffer1StateChangeSignal.RemoveListener(OnServerOffer1StateChange);
            }
            if (_serverOffer2StateChangeSignal != null)
            {
                _serverOffer2StateChangeSignal.RemoveListener(OnServerOffer2StateChange);
            }
        }

        /// <summary>
        /// Removes one tab and the offer behind it. serverOffer false targets the local offer, and
        /// its default index of -1 selects the local cleanup branch. If the removed tab was
        /// selected, the first remaining tab is selected.
        /// </summary>
        public void RemoveOffer(bool serverOffer, int serverOfferIndex = -1)
        {
            OffersTabButton offerToRemove = null;

            if (serverOffer == false)
            {
                // The local offer is the only tab created with the CoinsDiamonds type.
                offerToRemove = OfferButtons.Find(b => b.Type == OfferType.CoinsDiamonds);
            }
            else if (_offers.ServerSpecialOffers.Count > 1)
            {
                List<OffersTabButton> serverOffers = OfferButtons.FindAll(b => b.Type != OfferType.CoinsDiamonds);
                // The index is clamped to the last server tab. For example, with two server tabs,
                // index 1 picks the second; with three tabs, index 1 also picks the second.
                offerToRemove = serverOffers[Mathf.Min(serverOffers.Count - 1, serverOfferIndex)];
            }
            else
            {
                // With a single server offer left, its tab is the only tab that is not
                // CoinsDiamonds, whatever index was passed.
                offerToRemove = OfferButtons.Find(b => b.Type != OfferType.CoinsDiamonds);
            }

            // The button leaves OfferButtons before the data list shrinks below, which keeps tab
            // positions and data indexes in step.
            OfferButtons.Remove(offerToRemove);
            Destroy(offerToRemove.gameObject);

            ServerSpecialOffer offerToRemoveData;

            switch (serverOfferIndex)
            {
                case 0:
                    if (_serverOffer1StateChangeSignal != null)
                    {
                        _serverOffer1StateChangeSignal.RemoveListener(OnServerOffer1StateChange);
                    }
                    // The same clamp applies to the data. For example, if offer 0 was already
                    // removed, one entry remains, and an expiry with index 1 gives Min(0, 1) = 0,
                    // which removes that remaining entry.
                    offerToRemoveData =
                        _offers.ServerSpecialOffers[
                            Mathf.Min(_offers.ServerSpecialOffers.Count - 1, serverOfferIndex)];
                    if (offerToRemoveData != null)
                    {
                        _offers.ServerSpecialOffers.Remove(offerToRemoveData);
                    }
                    break;
                case 1:
                    if (_serverOffer2StateChangeSignal != null)
                    {
                        _serverOffer2StateChangeSignal.RemoveListener(OnServerOffer2StateChange);
                    }
                    offerToRemoveData =
                        _offers.ServerSpecialOffers[
                            Mathf.Min(_offers.ServerSpecialOffers.Count - 1, serverOfferIndex)];
                    if (offerToRemoveData != null)
                    {
                        _offers.ServerSpecialOffers.Remove(offerToRemoveData);
                    }
                    break;
                case -1:
                    if (OfferManager.SpecialOfferTimerRef)
                    {
                        OfferManager.SpecialOfferTimerRef.SignalOnTimerStateChange.RemoveListener(
                            OnSpecialOfferTimerStateChange);
                    }
                    // Clearing SpecialOffer changes the tab mapping in OnOfferTabButtonClick: tab
                    // i now maps directly to ServerSpecialOffers[i].
                    _offers.SpecialOffer = null;
                    break;
            }

            // Selects the new first tab only when the removed tab was being shown; otherwise the
            // current display stays as it is.
            if (_currentButton == offerToRemove)
            {
                OnOfferTabButtonClick(OfferButtons[0]);
            }
        }

        #endregion
    }
}
