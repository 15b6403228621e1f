/*
 * Trades a stack of duplicate hero cards plus coins for a random card of the same rarity, shown
 * through a scrolling card animation. PrepareToOpenWindow rolls the target with RollCard and draws
 * the state with UpdateVisual. A trade click checks coins and sends the trade to the server; on
 * success TradeInResponse deducts coins and cards locally and starts the roll. The animator event
 * leads through AnimationFinished to AfterRolling, which offers Claim or a diamond-priced Retry.
 * Both end in LateUpdate, which re-rolls, while trading10 and _retryAmount carry across these
 * steps and scale every price.
 */
using DorlaVia.View;
using Assets.ExternalAssets.DorlaVia.View.Window;
using DorlaVia.Utils;
using static Assets.Scripts.Core.Game;
using Assets.Scripts.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Graphic;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Core.Dough.View;
using TMPro;
using DorlaVia.Server.Playfab;
using PlayFab.ClientModels;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Utils.Analytics;
using Assets.Scripts.Utils.I2Utils;
using I2.Loc;

namespace Assets.Scripts.WindowsV2
{
	public class TradeWindowController: WindowControllerExtended
	{
		public Button CloseButton;
		public Button ClaimButton;
		public Button TradeButton;
		public Button Trade10Button;
		public Button RetryButton;
		public GameObject LoadingTradeButtonGO;
		public GameObject LoadingTrade10ButtonGO;
		public HeroCardController OriginalCardController;
		public TextMeshProUGUI CardCountText;
		public List<HeroCardController> ScrollingCards;
		public HeroCardController SelectedScrollingCard;
		public Animator ScrollingAnimation;
		public GameObject ParticlesGO;
		public AnimationEventReciever AnimationReciever;
		/// <summary>
		/// Seconds the claimed card stays on screen before a refresh is requested.
		/// </summary>
		public float ClaimedCardShowTime = 1.5f;
		public GameObject Locked;
		public Localize LockedDesc;
		public I2TermSelector NoAvailableCardsTerm;
		public I2TermSelector NotEnoughCardsTerm;
		public TextMeshProUGUI SelectedHeroName;
		public GameObject Cards;
		public GameObject CardBacks;
		public GameObject FakeCardBacks;
        public Image[] CardBackImages;
        public CurrencyDisplay TradePrice;
		public CurrencyDisplay Trade10Price;
		public CurrencyDisplay RetryPrice;

		public GameObject ClaimedCardGO;
		public HeroCardController ClaimedCard;

		public GameObject CommonInfoGO;
		public TextMeshProUGUI CommonCardCostText;

		public GameObject RareInfoGO;
		public TextMeshProUGUI RareCardCostText;

		public GameObject EpicInfoGO;
		public TextMeshProUGUI EpicCardCostText;

		/// <summary>
		/// Set by the trade click handlers to choose a multiplier of 1 or 10 for the coin and card
		/// deduction, the claim count and the retry price; only a claim resets it, so retries after
		/// a 10-trade stay priced at 10x.
		/// </summary>
		private bool trading10;


		private bool noAvailableCards;
		/// <summary>
		/// Both flags are set from coroutines or signal callbacks and consumed in LateUpdate, so
		/// the re-roll runs at a fixed point in the frame.
		/// </summary>
		private bool refreshInLateUpdate;
		private bool retryInLateUpdate;

		/// <summary>
		/// Captured on the first UpdateVisual; every later call puts the card row back at this
		/// position.
		/// </summary>
		private Vector3 _defaultCardTransformPosition;
		private bool defaultCardTransformPositionSet;

		/// <summary>
		/// Starts at 1 on open and after a claim, and rises by 1 after each paid retry. For
		/// example, with a retry price P while trading 10, the first retry costs 10P and the second
		/// 20P.
		/// </summary>
		protected int _retryAmount;
		protected int _cardCount;
		protected int _levelCost;
		protected Card _card, _selectedCard;
		/// <summary>
		/// Coin price of a single trade for the card's rarity, set by RollCard.
		/// </summary>
		protected long _price;

		protected virtual void OnEnable()
		{
			if(CloseButton)
				CloseButton.onClick.AddListener(OnCloseClick);
			if(TradeButton)
				TradeButton.onClick.AddListener(OnTradeClick);
			if(Trade10Button)
				Trade10Button.onClick.AddListener(OnTrade10Click);
			if(ClaimButton)
				ClaimButton.onClick.AddListener(OnClaimClicked);
			if(RetryButton)
				RetryButton.onClick.AddListener(OnRetryClicked);
		}

		protected virtual void OnDisable()
		{
			if(TradeButton)
				TradeButton.onClick.RemoveListener(OnTradeClick);
			if(Trade10Button)
				Trade10Button.onClick.RemoveListener(OnTrade10Click);
			if(CloseButton)
				CloseButton.onClick.RemoveListener(OnCloseClick);
			if(ClaimButton)
				ClaimButton.onClick.RemoveListener(OnClaimClicked);
			if(RetryButton)
				RetryButton.onClick.RemoveListener(OnRetryClicked);
			// A retry still waiting for its diamonds is dropped with the window.
			if(Singleton<PlayfabManager>.Instance)
				Singleton<PlayfabManager>.Instance.SignalOnCurrencySubtract.RemoveListener(RetryCurrencySpend);
		}

		/// <summary>
		/// A pending retry is handled first and returns, leaving any refresh flag for a later
		/// frame.
		/// </summary>
		private void LateUpdate()
		{
			if(retryInLateUpdate)
			{
				Retry();
				retryInLateUpdate = false;
				return;	
			}
			if(refreshInLateUpdate)
			{
				Refresh();
				refreshInLateUpdate = false;
			}
		}
		
		void OnCloseClick()
		{
			CloseWindow();
		}

		void UpdateVisual()
		{
			if(FakeCardBacks)
				FakeCardBacks.SetActive(true);
			if(LoadingTradeButtonGO)
				LoadingTradeButtonGO.SetActive(false);
			if(LoadingTrade10ButtonGO)
				LoadingTrade10ButtonGO.SetActive(false);
			
			// The first call only records the position, and later calls restore it.
			if(!defaultCardTransformPositionSet)
			{
				_defaultCardTransformPosition = Cards.transform.position;
				defaultCardTransformPositionSet = true;
			}
			else
				Cards.transform.position = _defaultCardTransformPosition;
				
			ClaimedCardGO.SetActive(false);
			if(CardBacks)
				CardBacks.SetActive(true);
			// Resets each back image to full opacity, keeping its color.
			if(CardBackImages != null)
			{
				foreach(var image in CardBackImages)
					image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
			}
			// Placeholder until DisplaySelectedCard writes the rolled card's name.
			SelectedHeroName.text = "...";

			SetCorrectInfo();

			OriginalCardController.LinkCard(_card.CardID);
			UpdateCountText();
			if(CloseButton)
				CloseButton.gameObject.SetActive(true);
			if(TradeButton)
				TradeButton.gameObject.SetActive(true);
			if(RetryButton)
				RetryButton.gameObject.SetActive(false);
			if(ClaimButton)
				ClaimButton.gameObject.SetActive(false);

			// No card exists to trade into at this rarity, so the window locks with that message
			// and returns before the scroll strip is filled.
			if(noAvailableCards)
			{
				if(Locked)
					Locked.SetActive(true);
				if(TradeButton)
					TradeButton.interactable = false;
				if(LockedDesc)
					LockedDesc.Term = NoAvailableCardsTerm.Term;
				if(Trade10Button)
					Trade10Button.gameObject.SetActive(false);
				return;
			}

			PopulateScrollingCards(LeveledCardPresets.Instance.GetPossibleCardsFromTrade(_card.Definition.RarityTag));

			var readyToTrade = CardUpgradeConstants.IsReadyToTrade(_card);
			if(readyToTrade)
			{
				if(Locked)
					Locked.SetActive(false);
				if(TradePrice)
					TradePrice.SetCurrency(CurrencyID.Coins, _price);
				TradeButton.interactable = true;
				// The 10-trade option only appears when IsReadyToTrade10 passes, priced at ten
				// single trades.
				if(CardUpgradeConstants.IsReadyToTrade10(_card))
				{
					if(Trade10Button)
						Trade10Button.gameObject.SetActive(true);
					Trade10Price.SetCurrency(CurrencyID.Coins, _price * 10);
				}
				else
				{
					if(Trade10Button)
						Trade10Button.gameObject.SetActive(false);
				}
			}
			else
			{
				if(Locked)
					Locked.SetActive(true);
				if(LockedDesc)
					LockedDesc.Term = NotEnoughCardsTerm.Term;
				TradeButton.interactable = false;
				if(Trade10Button)
					Trade10Button.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Shows only the panel for the card's rarity, with how many duplicates one trade takes,
		/// for example "5x" when GetTradeCardPrice returns 5. Any other rarity leaves all three
		/// panels hidden.
		/// </summary>
		void SetCorrectInfo()
		{
			CommonInfoGO.SetActive(false);
			RareInfoGO.SetActive(false);
			EpicInfoGO.SetActive(false);
			switch(_card.Definition.RarityTag)
			{
				case PlayerRarityTag.Common:
					CommonInfoGO.SetActive(true);
					CommonCardCostText.text = CardUpgradeConstants.GetTradeCardPrice(PlayerRarityTag.Common) + "x";
					break;
				case PlayerRarityTag.Rare:
					RareInfoGO.SetActive(true);
					RareCardCostText.text = CardUpgradeConstants.GetTradeCardPrice(PlayerRarityTag.Rare) + "x";
					break;
				case PlayerRarityTag.Epic:
					EpicInfoGO.SetActive(true);
					EpicCardCostText.text = CardUpgradeConstants.GetTradeCardPrice(PlayerRarityTag.Epic) + "x";
					break;
			}
		}

		/// <summary>
		/// Content that is not a CardID leaves the previous card and roll in place.
		/// </summary>
		protected internal override void PrepareToOpenWindow(object content)
		{
			_retryAmount = 1;
			if(content is CardID)
			{
				CardID cardID = (CardID)content;
				RollCard(cardID);			
				UpdateVisual();
			}
		}

        #region Callbacks

		/// <summary>
		/// Rolls a new target and redraws, then hides trade and close and replays the animation. No
		/// server trade is made, because the retry's diamonds were already spent.
		/// </summary>
		void Retry()
		{
			Refresh();
			if(TradeButton)
				TradeButton.gameObject.SetActive(false);
			if(Trade10Button)
				Trade10Button.gameObject.SetActive(false);
			if(CloseButton)
				CloseButton.gameObject.SetActive(false);
			StartRolling();
		}

		/// <summary>
		/// When no target exists, it returns early, so _selectedCard and _price keep their values
		/// from the previous roll.
		/// </summary>
		void RollCard(CardID cardID)
		{
			_card = Card.GetCachedCard(cardID);
			noAvailableCards = false;
			CardID selectedCardID = LeveledCardPresets.Instance.GetRandomCardForTradeAtRarity(_card.Definition.RarityTag);
			if(selectedCardID == CardID.Undefined)
			{
				noAvailableCards = true;
				return;
			}
			_selectedCard = Card.GetCachedCard(selectedCardID);
			_price = CardUpgradeConstants.GetTradePrice(_card.Definition.RarityTag);
		}

		/// <summary>
		/// With more than 6 slots, slots 3 onward cycle through the candidates and slots 0-2 copy
		/// the last three, so the strip's start matches its end. For example, 8 slots and cards
		/// c0,c1 give slots 3-7 c0,c1,c0,c1,c0, then slots 0-2 copy slots 5-7 as c0,c1,c0. The list
		/// needs at least one card, because each index is taken modulo its count.
		/// </summary>
		void PopulateScrollingCards(List<CardDefinition> cards)
		{
			if(ScrollingCards.Count > 6)
			{
				for(int i = 3; i < ScrollingCards.Count; i++)
				{
					ScrollingCards[i].LinkCard(cards[(i-3)%cards.Count].CardID);
				}

				for(int i = 0; i < 3; i++)
				{
					ScrollingCards[i].LinkCard(ScrollingCards[ScrollingCards.Count-3 + i].LinkedCardID);
				}
			}
			else
			{
				for(int i = 0; i < ScrollingCards.Count; i++)
				{
					ScrollingCards[i].LinkCard(cards[i%cards.Count].CardID);
				}
			}
			// This slot carries the rolled result, whatever the strip shows.
			SelectedScrollingCard.LinkCard(_selectedCard.CardID);
		}

		void UpdateCountText()
		{
			// Shows owned over required, for example "7/5" when 7 are owned and a trade takes 5.
			if(CardCountText)
				CardCountText.text = _card.Data.NumOfCardsOwned + "/" + CardUpgradeConstants.GetTradeCardPrice(_card.Definition.RarityTag);
		}

		void OnTradeClick()
		{
			trading10 = false;
			// Without enough coins, it opens the coin tab of the parent window's shop and changes
			// nothing else.
			if(Currency.Instance.Coins < _price)
			{
				var parentWindow = WindowManager.GetParentWindowDetail(gameObject);
				parentWindow.ShowShop(ShopWindow.ShopWindowController.Tab.Coins);
				return;
			}

			if(LoadingTradeButtonGO)
				LoadingTradeButtonGO.SetActive(true);

			if(CloseButton)
				CloseButton.gameObject.SetActive(false);
			if(Trade10Button)
				Trade10Button.gameObject.SetActive(false);

			GlobalAnalytics.LogCardTrade(_card.CardID.ToString(), _card.Data.Level);
			// The outcome arrives in TradeInResponse.
			CardPlayfab.Instance.TradeInCardOnServer(_card, TradeInResponse);
		}

		void OnTrade10Click()
		{
			trading10 = true;

			if(Currency.Instance.Coins < _price * 10)
			{
				var parentWindow = WindowManager.GetParentWindowDetail(gameObject);
				parentWindow.ShowShop(ShopWindow.ShopWindowController.Tab.Coins);
				return;
			}

			if(LoadingTrade10ButtonGO)
				LoadingTrade10ButtonGO.SetActive(true);

			if(CloseButton)
				CloseButton.gameObject.SetActive(false);
			if(TradeButton)
				TradeButton.gameObject.SetActive(false);

			GlobalAnalytics.LogCardTrade(_card.CardID.ToString(), _card.Data.Level);
			CardPlayfab.Instance.TradeIn10CardOnServer(_card, TradeInResponse);
		}

		/// <summary>
		/// A result error or any log at level "Error" closes the window without local changes.
		/// Otherwise coins and duplicates are deducted times 1 or 10. For example, trading 10 with
		/// a price of 100 and a trade card price of 5 takes 1000 coins and 50 cards.
		/// </summary>
		void TradeInResponse(ExecuteCloudScriptResult result)
		{
			if(result.Error != null)
			{
				Debug.LogError("Error on server when trading in: " + result.Error);
				CloseWindow();
				
				return;
			}
			if(result.Logs != null && result.Logs.Count > 0)
			{
				foreach(var log in result.Logs)
				{
					if(log.Level == "Error")
					{
						Debug.LogErrorFormat("Playfab: Error log with message: {0}", log.Message);
						CloseWindow();
						return;
					}
				}
			}

			var tradeAmount = trading10 ? 10 : 1;
			Currency.Instance.SpendCurrencyLocal(new CurrencyAmount(CurrencyID.Coins, _price*tradeAmount));
			_card.Data.NumOfCardsOwned -= CardUpgradeConstants.GetTradeCardPrice(_card.Definition.RarityTag)*tradeAmount;
			UpdateCountText();
			TradeButton.gameObject.SetActive(false);
			Trade10Button.gameObject.SetActive(false);
			if(LoadingTradeButtonGO)
				LoadingTradeButtonGO.SetActive(false);
			if(LoadingTrade10ButtonGO)
				LoadingTrade10ButtonGO.SetActive(false);
			StartRolling();
		}

		void StartRolling()
		{
			ScrollingAnimation.SetTrigger("Start");
			// Added on each roll and removed in AnimationFinished, so one animation event ends one
			// roll.
			AnimationReciever.SignalEventRecieved.AddListener(AnimationFinished);
			if(FakeCardBacks)
				FakeCardBacks.SetActive(false);
		}

		/// <summary>
		/// Rolls a new target for the same source card and redraws the window.
		/// </summary>
		void Refresh()
		{
			RollCard(_card.CardID);
			UpdateVisual();
		}

		void OnClaimClicked()
		{
			var claimAmount = trading10 ? 10 : 1;
			// Adds 1 or 10 copies of the rolled card, matching the trade that was made.
			CardUtils.UnlockAndAddCards(new List<CardAmount>() { new CardAmount(_selectedCard.CardID, claimAmount) }, false);
			_retryAmount = 1;
			trading10 = false;
			// One claim per roll: both choices go until the window resets.
			ClaimButton.gameObject.SetActive(false);
			RetryButton.gameObject.SetActive(false);
			
			StartCoroutine(ShowClaimedCardCoroutine());
		}

		void OnRetryClicked()
		{
			// The per-retry diamond price, multiplied by 10 for a 10-trade and by the running
			// _retryAmount.
			var retryPrice = CardUpgradeConstants.GetRetryPrice(_card.Definition.RarityTag);
			if(trading10)
				retryPrice *= 10;
			if(Currency.Instance.Diamonds < _retryAmount*retryPrice)
			{
				var parentWindow = WindowManager.GetParentWindowDetail(gameObject);
				parentWindow.ShowShop(ShopWindow.ShopWindowController.Tab.Diamonds);
				return;
			}

			// The retry only runs once the subtraction is signalled, through RetryCurrencySpend; the
			// button goes so that one retry is paid once.
			RetryButton.gameObject.SetActive(false);
			Singleton<PlayfabManager>.Instance.SignalOnCurrencySubtract.AddListener(RetryCurrencySpend);
			Currency.Instance.SpendCurrency(new CurrencyAmount(CurrencyID.Diamonds, _retryAmount*retryPrice));
		}

		/// <summary>
		/// Removes itself so that one subtraction triggers one retry. The increment makes the next
		/// retry dearer, and the retry itself waits for LateUpdate.
		/// </summary>
		void RetryCurrencySpend()
		{
			Singleton<PlayfabManager>.Instance.SignalOnCurrencySubtract.RemoveListener(RetryCurrencySpend);
			_retryAmount++;
			retryInLateUpdate = true;
		}

		#endregion

		void AnimationFinished()
		{
			AnimationReciever.SignalEventRecieved.RemoveListener(AnimationFinished);
			// The coroutine waits one frame before the result is shown.
			StartCoroutine(RollingFinishedCoroutine());
		}

		void AfterRolling()
		{
			DisplaySelectedCard();
			StartCoroutine(ParticlesCoroutine());
			ClaimButton.gameObject.SetActive(true);
			RetryButton.gameObject.SetActive(true);
			var retryPrice = CardUpgradeConstants.GetRetryPrice(_card.Definition.RarityTag);
			if(trading10)
				retryPrice *= 10;
			// The price displayed equals what OnRetryClicked will charge: base, times 10 when
			// trading 10, times _retryAmount.
			RetryPrice.SetCurrency(new CurrencyAmount(CurrencyID.Diamonds, retryPrice * _retryAmount));
		}

		void DisplaySelectedCard()
		{
			SelectedHeroName.text = _selectedCard.Definition.GetLocalizedName();
		}

		#region Coroutines

		IEnumerator RollingFinishedCoroutine()
		{
			yield return null;
			AfterRolling();
		}

		IEnumerator ShowClaimedCardCoroutine()
		{
			ClaimedCard.LinkCard(_selectedCard.CardID);
			ClaimedCardGO.SetActive(true);
			yield return new WaitForSeconds(ClaimedCardShowTime);
			// After the show time, LateUpdate refreshes the window for a fresh roll on the same
			// source card.
			refreshInLateUpdate = true;
		}

		IEnumerator ParticlesCoroutine()
		{
			if(ParticlesGO)
				ParticlesGO.SetActive(true);
			// Particles stay on for a fixed 3 seconds.
			yield return new WaitForSeconds(3f);
			if(ParticlesGO)
				ParticlesGO.SetActive(false);
		}

		#endregion
	}
}
