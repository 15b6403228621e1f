/*
 * Sorts the album's card controllers into an owned group and a locked group and shows an
 * owned-over-total count. The first update collects the child CardControllers. It clones the first
 * one or hides extras until their number matches the available card IDs. It then sorts owned and
 * locked cards and links each controller to one card ID. Later updates keep those links and only
 * move controllers by cached ownership, leaving team cards under their current parent. OnEnable
 * runs the update each time the object is enabled, and the locked group is hidden when no card is
 * locked.
 */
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
	public class AlbumCardsStack : MonoBehaviour
	{
		private void OnEnable()
		{
			UpdateCardsState();
		}

		public void UpdateCardsState()
		{
			// The first call, or a list that came back empty, goes through full initialization;
			// every later call only refreshes the existing links.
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
			int ownedCount = 0;
			int lockedCount = 0;
			for (int i = 0; i < this.AttachedCards.Count; i++)
			{
				this.AttachedCards[i].LinkSelf();
				CardData cachedCardData = CardData.GetCachedCardData(this.AttachedCards[i].LinkedCardID);
				if (!this.AttachedCards[i].InTeam)
				{
					if (cachedCardData != null && cachedCardData.Owned)
					{
						ownedCount++;
						this.AttachedCards[i].transform.SetParent(this.FoundCardsLayoutGroup);
					}
					else
					{
						this.AttachedCards[i].transform.SetParent(this.LockedCardsLayoutGroup);
						lockedCount++;
					}
				}
				else if (cachedCardData != null && cachedCardData.Owned)
				{
					ownedCount++;
				}
			}
			if (this.CardStats != null)
			{
				this.CardStats.text = ownedCount + "/" + this.AttachedCards.Count;
			}
			// The locked group is shown only while at least one non-team card is not owned.
			this.LockedCardsLayoutGroup.gameObject.SetActive(lockedCount > 0);
		}

		private void InitializeCardsState()
		{
			// Called without includeInactive, so only active child controllers are collected;
			// controllers hidden earlier are not found again.
			this.AttachedCards = base.transform.GetComponentsInChildren<CardController>().ToList<CardController>();
			List<Card> ownedCards = new List<Card>();
			List<Card> lockedCards = new List<Card>();
			List<CardID> allAvailableCardIDs = Singleton<LeveledCardPresets>.Instance.GetAllAvailableCardIDs();
			if (this.AttachedCards.Count < allAvailableCardIDs.Count)
			{
				// The first controller is the template, so at least one controller must exist
				// under this object; clones are placed under the template's parent.
				GameObject template = this.AttachedCards[0].gameObject;
				Transform parent = template.transform.parent;
				int missingCount = allAvailableCardIDs.Count - this.AttachedCards.Count;
				for (int i = 0; i < missingCount; i++)
				{
					GameObject clone = UnityEngine.Object.Instantiate<GameObject>(template, parent, false);
					this.AttachedCards.Add(clone.GetComponent<CardController>());
				}
			}
			else if (this.AttachedCards.Count > allAvailableCardIDs.Count)
			{
				Debug.LogError("Too many cards attached in album! Disabling...", null);
				// Walks from the end so removing an item never shifts the indices still to be
				// visited.
				for (int j = this.AttachedCards.Count - 1; j >= allAvailableCardIDs.Count; j--)
				{
					CardController cardController = this.AttachedCards[j];
					cardController.gameObject.SetActive(false);
					this.AttachedCards.Remove(cardController);
				}
			}
			foreach (CardID cardID in allAvailableCardIDs)
			{
				// Cards with no cached Card fall into neither list, so the controllers past owned
				// plus locked stay unlinked in this pass.
				Card cachedCard = Card.GetCachedCard(cardID);
				if (cachedCard != null)
				{
					CardData data = cachedCard.Data;
					if (data.Owned)
					{
						ownedCards.Add(cachedCard);
					}
					else
					{
						lockedCards.Add(cachedCard);
					}
				}
			}
			// Owned cards by RarityTag ascending, then AvailableFromArena descending; locked cards by
			// AvailableFromArena ascending, then RarityTag descending.
			ownedCards.Sort((Card a, Card b) => a.Definition.RarityTag != b.Definition.RarityTag ? a.Definition.RarityTag.CompareTo(b.Definition.RarityTag) : b.Definition.AvailableFromArena.CompareTo(a.Definition.AvailableFromArena));
			lockedCards.Sort((Card a, Card b) => a.Definition.AvailableFromArena != b.Definition.AvailableFromArena ? a.Definition.AvailableFromArena.CompareTo(b.Definition.AvailableFromArena) : b.Definition.RarityTag.CompareTo(a.Definition.RarityTag));
			// Owned cards fill controllers 0..ownedCards.Count-1 and locked cards follow from index
			// ownedCards.Count. Team cards are hidden here because their slots show them.
			for (int k = 0; k < ownedCards.Count; k++)
			{
				this.AttachedCards[k].LinkCard(ownedCards[k].CardID);
				this.AttachedCards[k].transform.SetParent(this.FoundCardsLayoutGroup);
				if (this.AttachedCards[k].InTeam)
				{
					this.AttachedCards[k].gameObject.SetActive(false);
				}
			}
			for (int l = 0; l < lockedCards.Count; l++)
			{
				this.AttachedCards[l + ownedCards.Count].LinkCard(lockedCards[l].CardID);
				this.AttachedCards[l + ownedCards.Count].transform.SetParent(this.LockedCardsLayoutGroup);
			}
			if (this.CardStats != null)
			{
				// After resizing, the controller count equals the number of available IDs; for
				// example, 12 IDs with 5 owned gives "5/12".
				this.CardStats.text = ownedCards.Count + "/" + this.AttachedCards.Count;
			}
			this.LockedCardsLayoutGroup.gameObject.SetActive(lockedCards.Count > 0);
		}

		/// <summary>
		/// Adds Level - 1 for each owned linked card, so a level-1 card adds nothing; levels 3 and
		/// 1 give 2. It reads AttachedCards, so UpdateCardsState must have run first.
		/// </summary>
		public int GetNumOfUpgrades()
		{
			int upgrades = 0;
			for (int i = 0; i < this.AttachedCards.Count; i++)
			{
				CardData cachedCardData = CardData.GetCachedCardData(this.AttachedCards[i].LinkedCardID);
				if (cachedCardData != null && cachedCardData.Owned)
				{
					upgrades += cachedCardData.Level - 1;
				}
			}
			return upgrades;
		}

		public List<CardController> AttachedCards { get; private set; }

		public Transform FoundCardsLayoutGroup;

		public Transform LockedCardsLayoutGroup;

		[Space(5f)]
		public Text CardStats;
	}
}
