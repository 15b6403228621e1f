/*
 * One team position whose card ID lives in the MultiplayerGlobalData static field chosen by
 * Position. InitializeSlot reads that field, fills an unlocked empty slot with an owned card not
 * already in the team, and then shows or hides the attached controller. UpdateLockedSlot sets the
 * locked flag from the player level; a locked slot is never auto-filled or put into edit mode. In
 * edit mode, the card's normal click handler is swapped for one that dispatches the controller's
 * team-changed signal.
 */
using System;
using static Assets.Scripts.Core.Game;
using Assets.Scripts.Data;
using static Assets.Scripts.Data.GlobalData;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Screens.AlbumScreen
{
	public class AlbumTeamSlot : MonoBehaviour
	{
		private void Awake()
		{
			// Without a parent controller, clicks in edit mode dispatch nothing, because
			// SlotCardChanged checks for it.
			this._teamController = base.GetComponentInParent<AlbumTeamController>();
			if (this._teamController == null)
			{
				Debug.LogError("Album Team Controller cannot be found!", null);
			}
		}

		private void SetCard(CardID positionID)
		{
			// Undefined means an empty slot: the card is hidden and the slot counts as unoccupied.
			if (positionID == CardID.Undefined)
			{
				this.AttachedCard.gameObject.SetActive(false);
				this.Occupied = false;
				return;
			}
			this.AttachedCard.gameObject.SetActive(true);
			// The team flags are set before LinkCard, so the controller is linked with them
			// already in place.
			this.AttachedCard.InAlbumCollection = false;
			this.AttachedCard.InTeam = true;
			this.AttachedCard.MaxLevel = false;
			this.AttachedCard.ReadyToUpgrade = false;
			this.AttachedCard.LinkCard(positionID);
			this.Occupied = true;
		}

		private void CheckInitValue(CardID storedID)
		{
			if (this._locked)
			{
				return;
			}
			// Only an empty stored ID triggers auto-fill; an ID already set is kept.
			if (storedID == CardID.Undefined)
			{
				this.AddRandomCardToSlot();
			}
		}

		private void AddRandomCardToSlot()
		{
			CardID cardID = CardID.Undefined;
			PlayerRarityTag[] rarities = new PlayerRarityTag[]
			{
				PlayerRarityTag.Common,
				PlayerRarityTag.Rare,
				PlayerRarityTag.Epic,
				PlayerRarityTag.Legendary
			};
			// Rarities are tried from Common upward, and the first owned card not in the team
			// wins. For example, if every owned Common is in the team and one Rare is free, the
			// Rare is chosen; if none is free, the slot stays empty.
			for (int i = 0; i < rarities.Length; i++)
			{
				foreach (CardID ownedCardID in CardUtils.GetCardOwnedWithRarity(rarities[i]))
				{
					if (cardID == CardID.Undefined && !this.IsInTeam(ownedCardID))
					{
						cardID = ownedCardID;
					}
				}
				if (cardID != CardID.Undefined)
				{
					this.SetNewCard(cardID);
					// After the ID is stored, every stack on the active album screen is updated so
					// its grouping and count see the new team card.
					this.UpdateStacks();
					return;
				}
			}
		}

		private void UpdateStacks()
		{
			AlbumScreenController albumScreenController = ScreenMgr.ActiveSceneController as AlbumScreenController;
			if (albumScreenController)
			{
				for (int i = 0; i < albumScreenController.CardStacks.Count; i++)
				{
					albumScreenController.CardStacks[i].UpdateCardsState();
				}
			}
		}

		private bool IsInTeam(CardID cardID)
		{
			// Compares against the stored IDs of all four slots, including this one.
			return MultiplayerGlobalData.Slot1ID == cardID || MultiplayerGlobalData.Slot2ID == cardID || MultiplayerGlobalData.Slot3ID == cardID || MultiplayerGlobalData.Slot4ID == cardID;
		}

		public void InitializeSlot()
		{
			// CheckInitValue may store a new ID, so SetCard reads the static field again instead
			// of reusing the earlier value.
			switch (this.Position)
			{
			case AlbumTeamSlot.SlotName.Slot1:
				this.CheckInitValue(MultiplayerGlobalData.Slot1ID);
				this.SetCard(MultiplayerGlobalData.Slot1ID);
				return;
			case AlbumTeamSlot.SlotName.Slot2:
				this.CheckInitValue(MultiplayerGlobalData.Slot2ID);
				this.SetCard(MultiplayerGlobalData.Slot2ID);
				return;
			case AlbumTeamSlot.SlotName.Slot3:
				this.CheckInitValue(MultiplayerGlobalData.Slot3ID);
				this.SetCard(MultiplayerGlobalData.Slot3ID);
				return;
			case AlbumTeamSlot.SlotName.Slot4:
				this.CheckInitValue(MultiplayerGlobalData.Slot4ID);
				this.SetCard(MultiplayerGlobalData.Slot4ID);
				return;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		public void UpdateLockedSlot(int level)
		{
			// Reaching UnlockLevel unlocks the slot; with UnlockLevel 5, level 4 is locked and
			// level 5 is unlocked.
			this._locked = level < this.UnlockLevel;
			if (this.LockedSlot)
			{
				this.LockedSlot.SetActive(this._locked);
			}
			if (!this._locked && this.RectMask != null)
			{
				// On unlock, the mask recalculates its clipping and moves to the last sibling, so
				// it draws above its siblings.
				this.RectMask.PerformClipping();
				this.RectMask.transform.SetAsLastSibling();
			}
		}

		public void EnableForChange()
		{
			if (this._locked)
			{
				return;
			}
			// Only occupied slots with a view enter edit mode: the normal click handler is
			// detached and the selector is shown.
			if (this.Occupied && this.AttachedCard.View != null)
			{
				this.AttachedCard.View.OnClickEvent += this.SlotCardChanged;
				this.AttachedCard.DeattachClickEvent();
				this.AttachedCard.View.Selector.SetActive(true);
			}
		}

		public void DisableForChange()
		{
			// Checks neither locked nor occupied, so it runs on every slot; removing a handler
			// that was never added has no effect on a C# event.
			if (this.AttachedCard.View != null)
			{
				this.AttachedCard.View.OnClickEvent -= this.SlotCardChanged;
				this.AttachedCard.AttachClickEvent();
				this.AttachedCard.View.Selector.SetActive(false);
			}
		}

		public void SetNewCard(CardID newID)
		{
			switch (this.Position)
			{
			case AlbumTeamSlot.SlotName.Slot1:
				MultiplayerGlobalData.Slot1ID = newID;
				break;
			case AlbumTeamSlot.SlotName.Slot2:
				MultiplayerGlobalData.Slot2ID = newID;
				break;
			case AlbumTeamSlot.SlotName.Slot3:
				MultiplayerGlobalData.Slot3ID = newID;
				break;
			case AlbumTeamSlot.SlotName.Slot4:
				MultiplayerGlobalData.Slot4ID = newID;
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
			this.SetCard(newID);
			// The shine is shown on every call, including when the new ID is Undefined.
			if (this.ShineObject != null)
			{
				this.ShineObject.SetActive(true);
			}
		}

		private void SlotCardChanged()
		{
			if (this._teamController)
			{
				this._teamController.SignalOnTeamChanged.Dispatch(this.AttachedCard.LinkedCardID);
			}
		}

		public bool Occupied;

		public AlbumTeamSlot.SlotName Position;

		public CardController AttachedCard;

		[Space(5f)]
		public int SlotIndex;

		public GameObject ShineObject;

		public GameObject LockedSlot;

		public TextMeshProUGUI UnlockText;

		public int UnlockLevel;

		public RectMask2D RectMask;

		private AlbumTeamController _teamController;

		private bool _locked;

		public enum SlotName
		{
			Slot1,
			Slot2,
			Slot3,
			Slot4
		}
	}
}
