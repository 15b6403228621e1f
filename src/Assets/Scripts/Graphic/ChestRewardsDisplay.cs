/*
 * Runs the chest-opening reward window: SetChest sets the chest sprites, SetRewards fills pooled
 * reward displays in a hidden preview container and builds the reveal order, and each chest tap
 * then reveals one reward. The first tap with rewards left only starts the open animation, and the
 * animator's opened event calls OnChestClick again to reveal the first reward. Each new reveal
 * moves the previous one into the summary container. Once all rewards are seen, a further tap or a
 * spawned video gift starts a coroutine that replays every summarized reward and then dispatches
 * OnAnimationDoneSignal. ClearRewards resets state between rounds and DeleteRewards tears
 * everything down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Core.Dough.View;
using Assets.Scripts.Data;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Mobile;
using Assets.Scripts.Objects.Chests;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.Perks;
using DorlaVia.View.Behaviour;
using DorlaVia.View.Window.Behaviour;
using strange.extensions.signal.impl;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Graphic
{
	public class ChestRewardsDisplay : AWindowBehaviour
	{
		public GameObject CardRewardDisplayPrefab;
		public GameObject CurrencyRewardDisplayPrefab;
        public GameObject GiftRewardDisplayPrefab;
        public GameObject PerkCardRewardDisplayPrefab;

        [Space(10F)]
        public OpenChestVideoReward OpenChestVideoReward;

        /// <summary>
        /// Write-only switch for tapping the chest; it also turns off raycasting on the button's
        /// graphic, so the graphic stops catching raycasts while disabled.
        /// </summary>
        public bool ChestInteractable
        {
			set
            {
				if (ChestButton != null)
                {
					ChestButton.interactable = value;

                    if (ChestButton.targetGraphic)
                    {
						ChestButton.targetGraphic.raycastTarget = value;
					}
				}
			}
		}

		/// <summary>
		/// Dispatched by the summary coroutine once its last item is activated; if the summary list
		/// is empty it never fires.
		/// </summary>
		public Signal OnAnimationDoneSignal { get { return _onAnimationDoneSignal; } }

		public Button ChestButton;
		public Animator ChestAnimator;
        public ChestAnimationControllerScript ChestAnimationControll;

        /// <summary>
        /// Seconds the summary waits between activating one summarized reward and the next; the
        /// last one gets no wait.
        /// </summary>
        public float SummarizationCardDelay = 0.5f;
		/// <summary>
		/// Animator speed given to the reward on show when the chest is tapped before that reward's
		/// animator reaches the Finished state; Summarize sets it back to 1.
		/// </summary>
		public float SpeedUpAnimationSpeed = 2.0f;

        /// <summary>
        /// Summary area: a revealed reward is moved here when the next one replaces it, and
        /// Summarize replays them under this parent.
        /// </summary>
        public RectTransform RewardContainerTransform;
		/// <summary>
		/// Pool and reveal stage: every display is created or re-parented here, hidden, before
		/// SetRewards orders them.
		/// </summary>
		public RectTransform RewardPreviewContainerTransform;

		private Signal _onAnimationDoneSignal = new Signal();

        [Space(10F)]
        public Image ChestOpenedImage;
        public Image ChestClosedImage;

        /// <summary>
        /// Pooled gift display reused across rounds; once it exists, PrepareGiftReward only resets
        /// its coin amount.
        /// </summary>
        private RewardVideoGiftCard _giftReward;
        /// <summary>
        /// Object reported by a gift card's spawned signal; destroyed when the view hides.
        /// </summary>
        private GameObject _giftRewCoins;
        /// <summary>
        /// Reveal order built by SetRewards: shuffled cards, shuffled perk cards, currencies in the
        /// given order, then the gift if it can be activated.
        /// </summary>
        private GameObject[] _rewardsToDisplay;
        /// <summary>
        /// Rewards already revealed and then replaced, in reveal order; Summarize walks this list.
        /// </summary>
        private List<GameObject> _rewardsToSummarize;

		/// <summary>
		/// Pools of display components reused across rounds; each grows to the largest count
		/// requested and never shrinks.
		/// </summary>
		private List<CurrencyDisplay> _currencyRewardsList = new List<CurrencyDisplay>();
		private List<RewardedCardController> _cardRewardsList = new List<RewardedCardController>();
        private List<RewardedPerkCardController> _perkCardRewardsList = new List<RewardedPerkCardController>();

        [Header("Counter")]
        public GameObject CounterGameObject;
        public TextMeshProUGUI                  CounterText;

        /// <summary>
        /// Reward currently on show; it joins the summary when the next reward appears or when the
        /// final tap starts the summary.
        /// </summary>
        private GameObject                      previouslyDisplayedReward;
        private Coroutine                       _animateCoroutine;
        /// <summary>
        /// Set by the first tap that finds hidden rewards, so the open animation is requested only
        /// once per round.
        /// </summary>
        private bool                            _chestOpened = false;
        private Chest                           showedChest;
        /// <summary>
        /// When true, the next tap that gets past the animation checks sends the reward on show to
        /// the summary and starts it.
        /// </summary>
        private bool                            allPreviewed;
        /// <summary>
        /// Set when a tap starts the summary, so a later spawned signal from a gift card does not
        /// add its object and start Summarize a second time.
        /// </summary>
        private bool                            ignoreVideoSpawnedSignal;
        /// <summary>
        /// Gift card component of the latest revealed reward, or null when that reward has none;
        /// each reveal overwrites it.
        /// </summary>
        private RewardVideoGiftCard             videoCard;
        /// <summary>
        /// Blocks taps between the request to open the chest and the animation's opened event.
        /// </summary>
        private bool                            waitingForChestOpening;

        protected internal override void OnShowView(BaseParentViewBehaviour parentView)
		{
			base.OnShowView(parentView);

			if (ChestButton != null)
			{
				// This class only ever disables the button; enabling it is left to callers of
				// ChestInteractable.
				ChestButton.interactable = false;
			}

			if (ChestButton != null)
			{
				ChestButton.onClick.AddListener(OnChestClick);
			}

            if (ChestAnimationControll)
            {
                // The chest animation's opened event completes the first tap; see
                // OnChestAnimationOpened.
                ChestAnimationControll.OnChestOpened.AddListener(OnChestAnimationOpened);
            }
        }

        protected internal override void OnHideView(BaseParentViewBehaviour parentView)
		{
			base.OnHideView(parentView);

			if (ChestButton != null)
			{
				// Removing the listeners added in OnShowView keeps repeated show and hide cycles
				// from stacking handlers.
				ChestButton.onClick.RemoveListener(OnChestClick);
			}

            if (ChestAnimationControll) 
            {
                ChestAnimationControll.OnChestOpened.RemoveListener(OnChestAnimationOpened);
            }

            if (_giftRewCoins)
            {
                Destroy(_giftRewCoins);
            }
        }

        protected override void OnDestroy()
        {
            DeleteRewards();
            base.OnDestroy();
        }

        /// <summary>
        /// Destroys every pooled and summarized display and leaves the card and currency lists
        /// null, so ClearRewards must run before SetRewards is used again; the perk list is only
        /// emptied and stays usable.
        /// </summary>
        public void DeleteRewards()
        {
            if (_cardRewardsList != null)
            {
                for (int i = 0; i < _cardRewardsList.Count; i++)
                {
                    Destroy(_cardRewardsList[i].gameObject);
                }

                _cardRewardsList = null;
            }


            if (_currencyRewardsList != null)
            {
                for (int i = 0; i < _currencyRewardsList.Count; i++)
                {
                    Destroy(_currencyRewardsList[i].gameObject);
                }

                _currencyRewardsList = null;
            }


            _perkCardRewardsList.ForEach(perk => Destroy(perk.gameObject));
            _perkCardRewardsList.Clear();

            if (_giftReward != null)
            {
                Destroy(_giftReward.gameObject);
                _giftReward = null;
            }

            if (RewardContainerTransform != null)
            {
                // Goes from the last child down; Unity defers Destroy to the end of the frame, so
                // childCount stays the same during the loop.
                for (int i = RewardContainerTransform.childCount - 1; i >= 0; i--)
                {
                    Transform child = RewardContainerTransform.GetChild(i);
                    if (child)
                    {
                        Destroy(child.gameObject);
                    }
                }
            }


            if (_rewardsToSummarize != null)
            {
                foreach (GameObject rewardDisplay in _rewardsToSummarize)
                {
                    Destroy(rewardDisplay);
                }
            }

            if (videoCard)
            {
                Destroy(videoCard.gameObject);
            }

            _rewardsToSummarize = new List<GameObject>();

            _rewardsToDisplay = null;

        }

        /// <summary>
        /// Resets for a fresh round: new empty lists, counter shown, open-chest bonus hidden and
        /// every per-round flag cleared.
        /// </summary>
        public void ClearRewards()
		{
            if (CounterGameObject != null)
            {
                CounterGameObject.SetActive(true);
            }

            if (OpenChestVideoReward)
            {
                OpenChestVideoReward.gameObject.SetActive(false);
            }

            if (_cardRewardsList != null)
			{
				for (int i = 0; i < _cardRewardsList.Count; i++)
				{
					Destroy(_cardRewardsList[i].gameObject);
				}
			}

			// Unlike DeleteRewards, fresh lists replace the old ones, so the pools start empty and
			// SetRewards can use them.
			_cardRewardsList = new List<RewardedCardController>();

			if (_currencyRewardsList != null)
			{
				for (int i = 0; i < _currencyRewardsList.Count; i++)
				{
					Destroy(_currencyRewardsList[i].gameObject);
				}
			}

			_currencyRewardsList = new List<CurrencyDisplay>();
			_perkCardRewardsList.ForEach(perk => Destroy(perk.gameObject));
			_perkCardRewardsList = new List<RewardedPerkCardController>();

			if (_giftReward != null)
			{
				Destroy(_giftReward.gameObject);
				_giftReward = null;
			}

			if (RewardContainerTransform != null)
			{
				for (int i = RewardContainerTransform.childCount - 1; i >= 0; i--)
				{
					Transform child = RewardContainerTransform.GetChild(i);
					if (child)
					{
						Destroy(child.gameObject);
					}
				}
			}

			if (videoCard)
			{
				Destroy(videoCard.gameObject);
			}

			_rewardsToDisplay = null;

            previouslyDisplayedReward = null;
            allPreviewed = false;
            ignoreVideoSpawnedSignal = false;
            _chestOpened = false;
            waitingForChestOpening = false;
		}

		/// <summary>
		/// Ensures at least currencyRewardAmount currency displays exist, all under the preview
		/// container at its origin; surplus displays stay in the pool and SetRewards hides them.
		/// </summary>
		private void PrepareCurrencyRewards(int currencyRewardAmount)
		{
            for (int i = 0; i < _currencyRewardsList.Count; i++)
            {
                // Displays used last round may still sit in the summary container, so they are
                // pulled back first.
                Transform cd = _currencyRewardsList[i].transform;
                cd.SetParent(RewardPreviewContainerTransform, false);
                cd.localPosition = Vector3.zero;

            }

            while (_currencyRewardsList.Count < currencyRewardAmount)
			{
				GameObject rewardDisplayObject = Instantiate(CurrencyRewardDisplayPrefab, RewardPreviewContainerTransform);
				rewardDisplayObject.SetActive(false);

				CurrencyDisplay currencyDisplay = rewardDisplayObject.GetComponent<CurrencyDisplay>();


                if (currencyDisplay != null)
				{
					_currencyRewardsList.Add(currencyDisplay);
                }
				else
				{
					Debug.LogError("[CardRewardsDisplay] CurrencyRewardDisplayPrefab does not contain currencyDisplay");
					throw new Exception("[CardRewardsDisplay] CurrencyRewardDisplayPrefab does not contain currencyDisplay");
				}

				// Try to make it the 2nd last child. This could be optimized by instantiating the display objects
				// we know we want to display now and then shuffling them. But instantiating all and cleaning will only be done when
				// we add a new object and we wait for it's animation to display anyway, so it doesn't add up.

				RectTransform rectTransform = rewardDisplayObject.transform as RectTransform;
				if (rectTransform != null)
				{
					rectTransform.localPosition = Vector3.zero;

					// Example: if the preview container holds 4 children after instantiation, the
					// new one moves to index 2, leaving the last child where it is.
					if (RewardPreviewContainerTransform.childCount > 1)
					{
						rectTransform.SetSiblingIndex(RewardPreviewContainerTransform.childCount - 2);
					}
				}
			}
		}

		/// <summary>
		/// Same pooling as for currencies, for card displays: existing ones are pulled back, then
		/// new ones are created until cardRewardAmount is reached.
		/// </summary>
		private void PrepareCardRewards(int cardRewardAmount)
		{
            for (int i = 0; i < _cardRewardsList.Count; i++)
            {
                Transform card = _cardRewardsList[i].transform;
                card.SetParent(RewardPreviewContainerTransform, false);
                card.localPosition = Vector3.zero;
            }
            
            while (_cardRewardsList.Count < cardRewardAmount)
			{
				GameObject rewardDisplayObject = Instantiate(CardRewardDisplayPrefab, RewardPreviewContainerTransform);
				rewardDisplayObject.SetActive(false);

				RewardedCardController rewardedCardController = rewardDisplayObject.GetComponent<RewardedCardController>();

				if (rewardedCardController != null)
				{
					_cardRewardsList.Add(rewardedCardController);
                }
				else
				{
					Debug.LogError("[CardRewardsDisplay] CardRewardDisplayPrefab does not contain RewardedCardController");
					throw new Exception("[CardRewardsDisplay] CardRewardDisplayPrefab does not contain RewardedCardController");
				}

				RectTransform rectTransform = rewardDisplayObject.transform as RectTransform;
				if (rectTransform != null)
				{
					rectTransform.localPosition = Vector3.zero;
					// Cards are placed in creation order: the third card created gets sibling
					// index 2, keeping cards ahead of other displays in the preview container.
					rectTransform.SetSiblingIndex(_cardRewardsList.Count - 1);
				}
			}
		}
        /// <summary>
        /// Pools perk-card displays the same way PrepareCardRewards pools card displays.
        /// </summary>
        private void PreparePerkCardRewards(int cardRewardAmount)
        {
            for (int i = 0; i < _perkCardRewardsList.Count; i++)
            {
                Transform card = _perkCardRewardsList[i].transform;
                card.SetParent(RewardPreviewContainerTransform, false);
                card.localPosition = Vector3.zero;
            }

            while (_perkCardRewardsList.Count < cardRewardAmount)
            {
                GameObject rewardDisplayObject = Instantiate(PerkCardRewardDisplayPrefab, RewardPreviewContainerTransform);
                rewardDisplayObject.SetActive(false);

                RewardedPerkCardController rewardedPerkCardController = rewardDisplayObject.GetComponent<RewardedPerkCardController>();

                if (rewardedPerkCardController != null)
                {
                    _perkCardRewardsList.Add(rewardedPerkCardController);
                }
                else
                {
                    Debug.LogError("[CardRewardsDisplay] CardRewardDisplayPrefab does not contain RewardedCardController");
                    throw new Exception("[CardRewardsDisplay] CardRewardDisplayPrefab does not contain RewardedCardController");
                }

                RectTransform rectTransform = rewardDisplayObject.transform as RectTransform;
                if (rectTransform != null)
                {
                    rectTransform.localPosition = Vector3.zero;
                    rectTransform.SetSiblingIndex(_perkCardRewardsList.Count - 1);
                }
            }
        }
        /// <summary>
        /// Reuses the pooled gift when it exists, only hiding it, re-parenting it and setting its
        /// coin amount, even an amount of 0; a new gift is made only for a positive amount with an
        /// assigned prefab.
        /// </summary>
        private void PrepareGiftReward(int giftRewardAmount)
        {
            if (_giftReward != null)
            {
                _giftReward.gameObject.SetActive(false);
                _giftReward.transform.SetParent(RewardPreviewContainerTransform, false);
                _giftReward.transform.localPosition = Vector3.zero;
                _giftReward.CurrencyDisplay.SetCurrency(CurrencyID.Coins, giftRewardAmount);
                return;
            }

            if (giftRewardAmount <= 0 || GiftRewardDisplayPrefab == null)
            {
                return;
            }

            GameObject rewardDisplayObject = Instantiate(GiftRewardDisplayPrefab, RewardPreviewContainerTransform);
            rewardDisplayObject.SetActive(false);

            _giftReward = rewardDisplayObject.GetComponent<RewardVideoGiftCard>();

            if (_giftReward.CurrencyDisplay)
            {
                _giftReward.CurrencyDisplay.SetCurrency(CurrencyID.Coins, giftRewardAmount);
            }

            RectTransform rectTransform = rewardDisplayObject.transform as RectTransform;
            if (rectTransform != null)
            {
                rectTransform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Remembers the chest for the coin-doubling check in SetRewards and applies its sprites; a
        /// null sprite keeps the current one.
        /// </summary>
        public void SetChest(Chest chest)
        {
            showedChest = chest;

            SetChestSprites(chest.ChestOpenedIcon, chest.ChestClosedIcon);
        }

        private void SetChestSprites(Sprite openedChest, Sprite closedChest)
        {
            if (ChestOpenedImage != null && openedChest != null)
            {
                ChestOpenedImage.sprite = openedChest;
            }
            if (ChestClosedImage != null && closedChest != null)
            {
                ChestClosedImage.sprite = closedChest;
            }
        }

        /// <summary>
        /// Returns how many rewards will be revealed. It throws before changing anything if the
        /// card, perk or currency prefab is missing, and a null list hides every pooled display of
        /// that kind.
        /// </summary>
        public int SetRewards(List<CurrencyAmount> currencyRewards, List<CardAmount> cardRewards, List<PerkCardAmount> perkRewards, int giftValue = 0)
		{
			if (CurrencyRewardDisplayPrefab == null)
			{
				Debug.LogError("[CardRewardsDisplay] CurrRewardDisplayPrefab is null");
				throw new Exception("[CardRewardsDisplay] CurrRewardDisplayPrefab is null");
			}

			if (CardRewardDisplayPrefab == null)
			{
				Debug.LogError("[CardRewardsDisplay] CardRewardDisplayPrefab is null");
				throw new Exception("[CardRewardsDisplay] CardRewardDisplayPrefab is null");
			}

            if (PerkCardRewardDisplayPrefab == null)
            {
                Debug.LogError("[CardRewardsDisplay] PerkCardRewardDisplayPrefab is null");
                throw new Exception("[CardRewardsDisplay] PerkCardRewardDisplayPrefab is null");
            }

            List<GameObject> displayedRewardsGameObjectList = new List<GameObject>();

            _rewardsToDisplay = null;
            previouslyDisplayedReward = null;
            allPreviewed = false;
            ignoreVideoSpawnedSignal = false;
            _chestOpened = false;
            waitingForChestOpening = false;

            // Returns the chest animator to its closed state so the open and tap steps replay for
            // the new round.
            ChestAnimator.SetBool("open", false);
            ChestAnimator.SetBool("empty", false);
            ChestAnimator.ResetTrigger("tap");
            ChestAnimator.SetTrigger("Restart");

            if (cardRewards != null)
			{
				PrepareCardRewards(cardRewards.Count);

				// OrderBy gives each card one random key and sorts by it, which shuffles the
				// reveal order; pool entry i then takes shuffledCards[i].
				var shuffledCards = cardRewards.OrderBy(a => Random.Range(0f, 1f)).ToList();

                for (int i = 0; i < _cardRewardsList.Count; i++)
				{
					RewardedCardController rewardedCardController = _cardRewardsList[i];

                    // Pool entries beyond the requested count are hidden and left out of the
                    // reveal.
                    if (i < cardRewards.Count)
					{
						CardAmount cardAmount = shuffledCards[i];

						rewardedCardController.LinkCard(cardAmount.CardID);
						rewardedCardController.SetNumOfRewardedCards(cardAmount.Value);
                        rewardedCardController.SetProgressBar();
                        rewardedCardController.gameObject.SetActive(false);
                        displayedRewardsGameObjectList.Add(rewardedCardController.gameObject);
                    }
					else
					{
						rewardedCardController.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				for (int i = 0; i < _cardRewardsList.Count; i++)
				{
					_cardRewardsList[i].gameObject.SetActive(false);
				}
			}

            if (perkRewards != null && perkRewards.Count > 0)
            {
                PreparePerkCardRewards(perkRewards.Count);

                var shuffledPerks = perkRewards.OrderBy(a => Random.Range(0f, 1f)).ToList();

                for (int i = 0; i < _perkCardRewardsList.Count; i++)
                {
                    RewardedPerkCardController rewardedPerkCardController = _perkCardRewardsList[i];

                    if (i < perkRewards.Count)
                    {
                        PerkCardAmount perkCardAmount = shuffledPerks[i];

                        rewardedPerkCardController.LinkCard(perkCardAmount.PerkID);
                        rewardedPerkCardController.SetNumOfRewardedCards(perkCardAmount.Value);
                        rewardedPerkCardController.gameObject.SetActive(false);
                        // Perk video activation only starts once the player's total matches reach
                        // NumMatchesBeforeShowDouble; before that, auto-activation is off and the
                        // video button is hidden.
                        if (GlobalData.ApplicationDataLoaded.NumMatchesBeforeShowDouble <= GlobalData.StatsData.MatchesPlayedTotal)
                        {
                            rewardedPerkCardController.ActivateIfReady(false);
                        }
                        else
                        {
                            rewardedPerkCardController.AutoActivateSelfAllowed = false;
                            if (rewardedPerkCardController.VideoButton)
                            {
                                rewardedPerkCardController.VideoButton.gameObject.SetActive(false);
                            }
                        }
                        displayedRewardsGameObjectList.Add(rewardedPerkCardController.gameObject);
                    }
                    else
                    {
                        rewardedPerkCardController.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < _perkCardRewardsList.Count; i++)
                {
                    _perkCardRewardsList[i].gameObject.SetActive(false);
                }
            }

            if (currencyRewards != null)
			{
				PrepareCurrencyRewards(currencyRewards.Count);

                for (int i = 0; i < _currencyRewardsList.Count; i++)
				{
					CurrencyDisplay rewardDisplay = _currencyRewardsList[i];

                    if (i < currencyRewards.Count)
					{
						// Currencies are not shuffled and are revealed in the order given.
						rewardDisplay.SetCurrency(currencyRewards[i]);
                        rewardDisplay.gameObject.SetActive(false);
                        displayedRewardsGameObjectList.Add(rewardDisplay.gameObject);

                        AfterLevelVideoReward videoReward = rewardDisplay.gameObject.GetComponent<AfterLevelVideoReward>();
                        if (videoReward)
                        {
                            // Coin doubling by video needs a chest set through SetChest, a coin
                            // reward, all tutorials played, a Wooden or Bronze chest, and enough
                            // matches: with NumMatchesBeforeShowDouble at 3 and 2 matches played,
                            // the video stays off.
                            bool canReward = showedChest && currencyRewards[i].ID == CurrencyID.Coins && GlobalData.HintsData.SoftCheckAllTutorialsPlayed && (showedChest.ChestID == ChestID.Wooden || showedChest.ChestID == ChestID.Bronze);
                            bool showVideo = canReward && !(GlobalData.ApplicationDataLoaded.NumMatchesBeforeShowDouble > GlobalData.StatsData.MatchesPlayedTotal);
                            if (showVideo)
                            {
                                videoReward.CurrencyDisplay = rewardDisplay;
                                videoReward.ActivateIfReady(true);
                            }
                            else
                            {
                                videoReward.AutoActivateSelfAllowed = false;
                                if (videoReward.VideoButton)
                                {
                                    videoReward.VideoButton.gameObject.SetActive(false);
                                }
                            }
                        }
                    }
					else
					{
						rewardDisplay.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				for (int i = 0; i < _currencyRewardsList.Count; i++)
				{
					_currencyRewardsList[i].gameObject.SetActive(false);
				}
			}

			// Entered when there is a gift value now or a pooled gift from an earlier round, so an
			// old gift is hidden and its amount updated even when this round has none.
			if (giftValue > 0 || _giftReward != null)
			{
                PrepareGiftReward(giftValue);
                // The gift joins the reveal only when the round has a gift value and it can be
                // activated. Otherwise it stays hidden in the preview container.
                if (giftValue > 0 && _giftReward != null && _giftReward.CanBeActivated())
                {
                    displayedRewardsGameObjectList.Add(_giftReward.gameObject);
                }
            }

            if (OpenChestVideoReward != null)
            {
                // The last sibling is drawn above its siblings in a UI layout.
                OpenChestVideoReward.transform.SetAsLastSibling();
            }

            _rewardsToDisplay = displayedRewardsGameObjectList.ToArray();
			_rewardsToSummarize = new List<GameObject>();

            // Right after setup nothing is active or summarized, so the hidden count equals the
            // number of rewards to reveal; the text is set even when the counter stays hidden.
            if (CounterGameObject != null && GetHiddenCardsCount() > 0)
            {
                CounterGameObject.SetActive(true);
            }
            if (CounterText != null)
            {
                CounterText.text = GetHiddenCardsCount().ToString();
            }

            return _rewardsToDisplay != null ? _rewardsToDisplay.Length : 0;
		}

        /// <summary>
        /// Reveals the first reward that is neither summarized nor already active, first moving the
        /// reward on show into the summary container and list, and returns how many rewards lie
        /// after it. Example: with 5 rewards, revealing index 1 returns 3.
        /// </summary>
        private int AnimateOneReward()
        {
            if (_rewardsToDisplay == null || _rewardsToDisplay.Length == 0)
            {
                return 0;
            }

            int i = 0;
            for (; i < _rewardsToDisplay.Length; i++)
            {
                GameObject reward = _rewardsToDisplay[i];

                if (_rewardsToSummarize.Contains(reward))
                {
                    continue;
                }

                if (reward.activeSelf)
                {
                    continue;
                }
                if (previouslyDisplayedReward)
                {
                    previouslyDisplayedReward.SetActive(false);
                    previouslyDisplayedReward.transform.SetParent(RewardContainerTransform, false);
                    _rewardsToSummarize.Add(previouslyDisplayedReward);
                }

                reward.SetActive(true);
                reward.transform.SetAsLastSibling();
                previouslyDisplayedReward = reward;

                // A revealed gift card gets its spawned listener here, which leads to
                // OnVideoRewardSpawned.
                videoCard = reward.GetComponent<RewardVideoGiftCard>();
                
                if (videoCard != null)
                {
                    videoCard.OnRewardCardSpawned.AddListener(OnVideoRewardSpawned);
                }

                break;
            }

            return _rewardsToDisplay.Length - i - 1;
        }

        /// <summary>
        /// Needs _rewardsToDisplay set, so call it only after SetRewards. It counts from the first
        /// reward that is neither shown nor queued for the summary to the end of the array.
        /// </summary>
        public int GetHiddenCardsCount()
        {
            int i = 0;
            for (; i < _rewardsToDisplay.Length; i++)
            {
                GameObject reward = _rewardsToDisplay[i];

                if (!reward.activeSelf && !_rewardsToSummarize.Contains(reward))
                {
                    break;
                }
            }

            // Example: with 5 rewards, the first two summarized and the third on show, i stops at
            // 3 and the count is 2.
            return _rewardsToDisplay.Length - i;
        }

        /// <summary>
        /// Called by the chest animation's opened event; clearing the wait flag first lets the
        /// repeated OnChestClick pass its guard and reveal the first reward.
        /// </summary>
        private void OnChestAnimationOpened()
        {
            waitingForChestOpening = false;
            OnChestClick();
        }

        /// <summary>
        /// The spawned object is kept for cleanup even when a tap already started the summary;
        /// otherwise it joins the summary as the last item and starts Summarize.
        /// </summary>
        private void OnVideoRewardSpawned(GameObject reward)
        {
            _giftRewCoins = reward;
            if (ignoreVideoSpawnedSignal)
            {
                return;
            }

            reward.transform.SetParent(RewardContainerTransform, false);
            reward.SetActive(false);

            _rewardsToSummarize.Add(reward);

            ChestInteractable = false;
            SummarizeCards();
        }

        /// <summary>
        /// Walks the summary list across frames; the list must not change while this runs, because
        /// a List throws when modified during enumeration.
        /// </summary>
        private IEnumerator Summarize()
		{
			foreach (GameObject rewardDisplayObject in _rewardsToSummarize)
			{
				rewardDisplayObject.SetActive(true);
				Animator anim = rewardDisplayObject.GetComponent<Animator>();
				if (anim)
				{
					anim.SetBool("summary", true);
					anim.speed = 1;
				}

				// IndexOf returns the first match, so the last item is found by its position; it
				// sets the chest's empty state and fires the done signal without waiting.
				if (_rewardsToSummarize.IndexOf(rewardDisplayObject) == _rewardsToSummarize.Count - 1)
				{
					ChestAnimator.SetBool("empty", true);
					_onAnimationDoneSignal.Dispatch();
					ChestInteractable = false;
					yield return null;
				}
				else
				{
					yield return new WaitForSeconds(SummarizationCardDelay);
				}
			}
		}

		private void SummarizeCards()
		{
			StartCoroutine(nameof(Summarize));
		}

		/// <summary>
		/// Each tap advances the reveal by one step. Taps are ignored while the open animation
		/// runs. A tap speeds up a reward animation that has not finished, starts the summary once
		/// everything was previewed, plays the open animation on the first tap, and otherwise
		/// reveals the next reward.
		/// </summary>
		private void OnChestClick()
		{
			if (waitingForChestOpening)
			{
				return;
			}

			if (previouslyDisplayedReward)
			{
				Animator anim = previouslyDisplayedReward.GetComponent<Animator>();
				if (anim )
				{
					// A tap on an unfinished reveal only speeds it up; once the reveal reaches
					// Finished, the next tap continues.
					if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Finished"))
					{
						anim.speed = SpeedUpAnimationSpeed;
						return;
					}
				}
			}

			if (allPreviewed && previouslyDisplayedReward)
			{
				previouslyDisplayedReward.transform.SetParent(RewardContainerTransform, false);
				previouslyDisplayedReward.SetActive(false);

				_rewardsToSummarize.Add(previouslyDisplayedReward);

                ChestInteractable = false;
				ignoreVideoSpawnedSignal = true;
                SummarizeCards();

                return;
			}

			if (ChestAnimator != null)
			{
				// Set on every tap that reaches this point; it stays true until SetRewards resets
				// it.
				ChestAnimator.SetBool("open", true);
			}

			int hiddenCards = GetHiddenCardsCount();

			if (hiddenCards > 0)
			{
				if (!_chestOpened)
				{
					_chestOpened = true;
					SoundManager.PlaySFX(SoundModel.Instance.ChestOpened);
					// The reveal itself waits for the opened event, which calls back into this
					// method.
					waitingForChestOpening = true;
					return;
				}

				SoundManager.PlaySFX(SoundModel.Instance.RandomCardFlip);
				ChestAnimator.SetTrigger("tap");
				hiddenCards = AnimateOneReward();
                if (CounterText != null)
                {
                    CounterText.text = hiddenCards.ToString();
                }
				// With the last reward shown and no open-chest video available, the next tap takes
				// the summary branch.
				if (hiddenCards == 0)
				{
                    if (!OpenChestVideoReward || !OpenChestVideoReward.CanBeActivated())
                    {
                        if (CounterGameObject != null)
                        {
                            CounterGameObject.SetActive(false);
                        }

                        allPreviewed = true;
                    }
				}
                
                return;
			}
			

            // Reached when no reward is hidden: either none were set, or the last one was revealed
            // while the open-chest video could be activated. The video is offered, taps are turned
            // off and the round counts as previewed.
            if (OpenChestVideoReward)
            {
                OpenChestVideoReward.ActivateIfReady(true);
            }

            ChestInteractable = false;
            _chestOpened = false;

            if (CounterGameObject != null)
            {
                CounterGameObject.SetActive(false);
            }
            allPreviewed = true;
        }
	}
}
