/*
 * Button that scrolls the album content to the first of a list of new cards and selects that card
 * when it arrives. A click computes a target anchored position for ContentPanel. A coroutine then
 * moves the panel toward it until within DistanceToStop and calls SelectCard. While enabled, it
 * listens to CardData.OnNewStateCancle, drops matching cards and hides itself when the list
 * empties; SetNewCards also hides it for a null or empty list.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Data.Cards;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Playfab;
using Boomlagoon.JSON;
using DorlaVia.ExtensionMethods;
using DorlaVia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Screens.AlbumScreen
{
	[RequireComponent(typeof(Button))]
	public class AlbumSelectedCardScroller : MonoBehaviour
	{
		private void Awake()
		{
			this._button = base.GetComponent<Button>();
		}

		private void OnEnable()
		{
			// Listeners are added in OnEnable and removed in OnDisable, so repeated enabling does
			// not stack handlers.
			this._button.onClick.AddListener(this.ScrollToObject);
			CardData.OnNewStateCancle += this.OnNewStateCancle;
		}

		private void OnDisable()
		{
			this._button.onClick.RemoveListener(this.ScrollToObject);
			CardData.OnNewStateCancle -= this.OnNewStateCancle;
		}

		public void SetNewCards(List<CardController> newCards)
		{
			if (newCards == null || newCards.Count == 0)
			{
				base.gameObject.SetActive(false);
				return;
			}
			this.NewCards = newCards;
		}

		private void ScrollToObject()
		{
			// The target is always the first remaining new card; cards leave the list only through
			// OnNewStateCancle.
			this.CardToScrollTo = this.NewCards[0];
			if (this.CardToScrollTo == null)
			{
				return;
			}
			RectTransform cardRect = this.CardToScrollTo.GetComponent<RectTransform>();
			// Forces the layout to update first so the card and panel positions read below match
			// the current layout.
			Canvas.ForceUpdateCanvases();
			// The offset between the panel and the card, both in the scroller's local space, gives
			// how far the content must move to bring the card to the panel's position.
			Vector2 offset = this.Scroller.transform.InverseTransformPoint(this.ContentPanel.position) - this.Scroller.transform.InverseTransformPoint(cardRect.position);
			// The target puts the card 0.7 of its height below the offset point. Example: offset.y =
			// 500 and height 200 give y = 360.
			base.StartCoroutine(this.ScrollTowardsTheCard(this.ContentPanel.anchoredPosition.WithY(offset.y - 0.7f * cardRect.rect.height), this.CardToScrollTo));
		}

		private IEnumerator ScrollTowardsTheCard(Vector2 to, CardController selectedCard)
		{
			// An overscrolled (negative) position is set to 0.1 before starting; if it drops below
			// zero mid-move, the loop stops early but the card is still selected.
			if (this.Scroller.verticalNormalizedPosition < 0f)
			{
				this.Scroller.verticalNormalizedPosition = 0.1f;
			}
			while (Vector2.Distance(this.ContentPanel.anchoredPosition, to) > this.DistanceToStop)
			{
				if (this.Scroller.verticalNormalizedPosition < 0f)
				{
					break;
				}
				// MoveTowards caps each frame's step at ScrollSpeed * deltaTime, for example 80 *
				// 0.016 = 1.28 units, and never overshoots the target.
				this.ContentPanel.anchoredPosition = Vector2.MoveTowards(this.ContentPanel.anchoredPosition, to, this.ScrollSpeed * Time.deltaTime);
				yield return null;
			}
			selectedCard.SelectCard();
		}

		private void OnNewStateCancle(CardData data)
		{
			// Removes every new card linked to the cancelled card's ID, not just the first one.
			this.NewCards.RemoveAll((CardController c) => c.LinkedCardID == data.ID);
			if (this.NewCards.Count == 0)
			{
				base.gameObject.SetActive(false);
			}
		}

		public ScrollRect Scroller;

		public RectTransform ContentPanel;

		private Button _button;

		public float ScrollSpeed = 80f;

		public float DistanceToStop = 10f;

		public CardController CardToScrollTo;

		public List<CardController> NewCards;
	}
}
