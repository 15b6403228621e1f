using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Scripts.Core.Game;
using Assets.Scripts.Data;
using Assets.Scripts.Data.Cards;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Playfab;
using DorlaVia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Assets.Scripts.Screens.AlbumScreen
{
	/// <summary>
	/// Holds one CardController per available card ID. Owned cards go under FoundCardsLayoutGroup,
	/// the rest under LockedCardsLayoutGroup, and CardStats shows the owned count over the total.
	/// </summary>
	public class AlbumCardsStack : MonoBehaviour
	{
		private void OnEnable()
		{
			UpdateCardsState();
		}

		/// <summary>
		/// The first call, when the list is null or empty, builds and links the cards. Later calls
		/// keep the links and only move cards between the two groups.
		/// </summary>
		public void UpdateCardsState()
		{
			if (this.AttachedCards == null || this.AttachedCards.Count < 1)
			{
				this.InitializeCardsState();
				return;
			}
			this.RefreshCardsState();
		}

		/// <summary>
		/// Cards in the team keep their parent and stay out of both groups, but count as owned.
		/// Example: 10 cards, 6 owned outside the team, 1 in the team gives "7/10".
		/// </summary>
		private void RefreshCardsState()
		{
			int num = 0;
			int num2 = 0;
			for (int i = 0; i < this.AttachedCards.Count; i++)
			{
				this.AttachedCards[i].LinkSelf();
				CardData cachedCardData = CardData.GetCachedCardData(this.AttachedCards[i].LinkedCardID);
				if (!this.AttachedCards[i].InTeam)
				{
					if (cachedCardData != null && cachedCardData.Owned)
					{
						num++;
						this.AttachedCards[i].transform.SetParent(this.FoundCardsLayoutGroup);
					}
					else
					{
						this.AttachedCards[i].transform.SetParent(this.LockedCardsLayoutGroup);
						num2++;
					}
				}
				else if (cachedCardData != null && cachedCardData.Owned)
				{
					num++;
				}
			}
			if (this.CardStats != null)
			{
				this.CardStats.text = string.Concat(new object[]
				{
					num,
					"/",
					this.AttachedCards.Count
				});
			}
			// The locked group is hidden when no card outside the team is unowned.
			this.LockedCardsLayoutGroup.gameObject.SetActive(num2 > 0);
		}

		private void InitializeCardsState()
		{
			// GetComponentsInChildren without includeInactive collects only active children.
			this.AttachedCards = base.transform.GetComponentsInChildren<CardController>().ToList<CardController>();
			List<Card> list = new List<Card>();
			List<Card> list2 = new List<Card>();
			List<CardID> allAvailableCardIDs = Singleton<LeveledCardPresets>.Instance.GetAllAvailableCardIDs();
			// The stack must start with at least one CardController child, because extra cards are
			// cloned from the first one under the same parent.
			if (this.AttachedCards.Count < allAvailableCardIDs.Count)
			{
				GameObject gameObject = this.AttachedCards[0].gameObject;
				Transform parent = gameObject.transform.parent;
				int num = allAvailableCardIDs.Count - this.AttachedCards.Count;
				for (int i = 0; i < num; i++)
				{
					GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(gameObject, parent, false);
					this.AttachedCards.Add(gameObject2.GetComponent<CardController>());
				}
			}
			else if (this.AttachedCards.Count > allAvailableCardIDs.Count)
			{
				Debug.LogError("Too many cards attached in album! Disabling...", null);
				// Walks from the end, so removing an entry leaves the lower indices valid.
				for (int j = this.AttachedCards.Count - 1; j >= allAvailableCardIDs.Count; j--)
				{
					CardController cardController = this.AttachedCards[j];
					cardController.gameObject.SetActive(false);
					this.AttachedCards.Remove(cardController);
				}
			}
			foreach (CardID key in allAvailableCardIDs)
			{
				// IDs without a cached Card are skipped, so they are linked to no controller here.
				Card cachedCard = Card.GetCachedCard(key);
				if (cachedCard != null)
				{
					CardData data = cachedCard.Data;
					if (data.Owned)
					{
						list.Add(cachedCard);
					}
					else
					{
						list2.Add(cachedCard);
					}
				}
			}
			// Owned cards by RarityTag ascending, then AvailableFromArena descending; locked cards by
			// AvailableFromArena ascending, then RarityTag descending.
			list.Sort((Card a, Card b) => a.Definition.RarityTag != b.Definition.RarityTag ? a.Definition.RarityTag.CompareTo(b.Definition.RarityTag) : b.Definition.AvailableFromArena.CompareTo(a.Definition.AvailableFromArena));
			list2.Sort((Card a, Card b) => a.Definition.AvailableFromArena != b.Definition.AvailableFromArena ? a.Definition.AvailableFromArena.CompareTo(b.Definition.AvailableFromArena) : b.Definition.RarityTag.CompareTo(a.Definition.RarityTag));
			// Owned cards fill controllers 0..list.Count-1 and locked cards follow from index
			// list.Count. Team cards are hidden here because their slots show them.
			for (int k = 0; k < list.Count; k++)
			{
				this.AttachedCards[k].LinkCard(list[k].CardID);
				this.AttachedCards[k].transform.SetParent(this.FoundCardsLayoutGroup);
				if (this.AttachedCards[k].InTeam)
				{
					this.AttachedCards[k].gameObject.SetActive(false);
				}
			}
			for (int l = 0; l < list2.Count; l++)
			{
				this.AttachedCards[l + list.Count].LinkCard(list2[l].CardID);
				this.AttachedCards[l + list.Count].transform.SetParent(this.LockedCardsLayoutGroup);
			}
			// Here the owned count includes cards in the team.
			if (this.CardStats != null)
			{
				this.CardStats.text = string.Concat(new object[]
				{
					list.Count,
					"/",
					this.AttachedCards.Count
				});
			}
			this.LockedCardsLayoutGroup.gameObject.SetActive(list2.Count > 0);
		}

		/// <summary>
		/// Sums Level - 1 over owned cards, so a level 1 card adds nothing. Cards at levels 3 and 5
		/// give 2 + 4 = 6.
		/// </summary>
		public int GetNumOfUpgrades()
		{
			int num = 0;
			for (int i = 0; i < this.AttachedCards.Count; i++)
			{
				CardData cachedCardData = CardData.GetCachedCardData(this.AttachedCards[i].LinkedCardID);
				if (cachedCardData != null && cachedCardData.Owned)
				{
					num += cachedCardData.Level - 1;
				}
			}
			return num;
		}

		public List<CardController> AttachedCards { get; private set; }

		public Transform FoundCardsLayoutGroup;

		public Transform LockedCardsLayoutGroup;

		[Space(5f)]
		public Text CardStats;
	}
}
