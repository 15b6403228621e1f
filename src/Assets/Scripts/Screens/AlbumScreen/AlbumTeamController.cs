/*
 * Groups the four team slots of the album screen, finds slots and cards by card ID, sums team
 * damage, and passes refresh, level and edit-mode calls on to each slot. In edit mode, clicking a
 * slot's card dispatches SignalOnTeamChanged with that card's ID. ChangeTeamCard then leaves edit
 * mode on all slots, stores the new ID through the chosen slot and plays a sound.
 */
using DorlaVia.Server.Playfab;
using System;
using System.Linq;
using static Assets.Scripts.Core.Game;
using Assets.Scripts.Data;
using static Assets.Scripts.Data.GlobalData;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Playfab;
using CodeStage.AntiCheat.ObscuredTypes;
using DorlaVia.Utils;
using strange.extensions.signal.impl;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Screens.AlbumScreen
{
	public class AlbumTeamController : MonoBehaviour
	{
		public Signal<CardID> SignalOnTeamChanged
		{
			get
			{
				return this._signalOnTeamChanged;
			}
		}

		private void Awake()
		{
			// This order maps array indices 0 to 3 onto Slot1 to Slot4, which GetTeamAttack and
			// GetCardFromTeam(int) rely on.
			this._teamSlots = new AlbumTeamSlot[]
			{
				this.Slot1,
				this.Slot2,
				this.Slot3,
				this.Slot4
			};
		}

		private void OnEnable()
		{
			// Each enable reinitializes the slots, which may auto-fill an empty unlocked slot with
			// an owned card.
			foreach (AlbumTeamSlot albumTeamSlot in this._teamSlots)
			{
				if (albumTeamSlot != null)
				{
					albumTeamSlot.InitializeSlot();
				}
			}
		}

		/// <summary>
		/// Sums Damage over the occupied slots; an emptied slot keeps its last card linked but adds nothing.
		/// </summary>
		public float GetTeamAttack()
		{
			float attack = 0f;
			// Loops over a fixed four entries without a null check, so all four slot fields must
			// be assigned.
			for (int i = 0; i < 4; i++)
			{
				if (this._teamSlots[i].Occupied)
				{
					attack += CardUpgradeConstants.GetFighterLevelStats(this.GetCardFromTeam(i).LinkedCardID).Damage;
				}
			}
			return attack;
		}

		public CardController GetCardFromTeam(CardID cardID)
		{
			// Empty slots are skipped even though their controller keeps its last linked ID; the
			// first matching slot in Slot1 to Slot4 order wins.
			AlbumTeamSlot albumTeamSlot = this._teamSlots.FirstOrDefault((AlbumTeamSlot s) => s.Occupied && s.AttachedCard.LinkedCardID == cardID);
			if (albumTeamSlot != null)
			{
				return albumTeamSlot.AttachedCard;
			}
			return null;
		}

		/// <summary>
		/// The index must be 0 to 3; the attached card is returned even when the slot is not
		/// occupied.
		/// </summary>
		public CardController GetCardFromTeam(int index)
		{
			if (this._teamSlots[index] != null)
			{
				return this._teamSlots[index].AttachedCard;
			}
			return null;
		}

		public AlbumTeamSlot GetSlotByCardID(CardID cardID)
		{
			// Same lookup as GetCardFromTeam(CardID), but it returns the slot; the result is null
			// when no occupied slot holds the ID.
			AlbumTeamSlot albumTeamSlot = this._teamSlots.FirstOrDefault((AlbumTeamSlot s) => s.Occupied && s.AttachedCard.LinkedCardID == cardID);
			if (albumTeamSlot != null)
			{
				return albumTeamSlot;
			}
			return null;
		}

		public void UpdateSlots()
		{
			foreach (AlbumTeamSlot albumTeamSlot in this._teamSlots)
			{
				if (albumTeamSlot != null)
				{
					albumTeamSlot.InitializeSlot();
				}
			}
		}

		public void UpdateSlot(CardID updatedCard)
		{
			// Only the occupied slot holding the ID is refreshed; nothing happens if none does.
			AlbumTeamSlot albumTeamSlot = this._teamSlots.FirstOrDefault((AlbumTeamSlot s) => s.Occupied && s.AttachedCard.LinkedCardID == updatedCard);
			if (albumTeamSlot != null)
			{
				albumTeamSlot.InitializeSlot();
			}
		}

		public void UpdateLockedSlots()
		{
			// Reads the current player level from the PlayfabManager singleton and applies it to
			// every slot.
			int level = Singleton<PlayfabManager>.Instance.Player.Level;
			this.OnPlayerLevelChange(level);
		}

		public void OnPlayerLevelChange(int level)
		{
			this.Slot1.UpdateLockedSlot(level);
			this.Slot2.UpdateLockedSlot(level);
			this.Slot3.UpdateLockedSlot(level);
			this.Slot4.UpdateLockedSlot(level);
		}

		public void EnableForChange()
		{
			this.Slot1.EnableForChange();
			this.Slot2.EnableForChange();
			this.Slot3.EnableForChange();
			this.Slot4.EnableForChange();
		}

		public void DisableForChange()
		{
			this.Slot1.DisableForChange();
			this.Slot2.DisableForChange();
			this.Slot3.DisableForChange();
			this.Slot4.DisableForChange();
		}

		public void ChangeTeamCard(AlbumTeamSlot.SlotName slot, CardID newID)
		{
			// Edit mode is turned off on all slots first, so each card's change handler is removed
			// before SetNewCard relinks the chosen slot.
			this.DisableForChange();
			switch (slot)
			{
			case AlbumTeamSlot.SlotName.Slot1:
				this.Slot1.SetNewCard(newID);
				break;
			case AlbumTeamSlot.SlotName.Slot2:
				this.Slot2.SetNewCard(newID);
				break;
			case AlbumTeamSlot.SlotName.Slot3:
				this.Slot3.SetNewCard(newID);
				break;
			case AlbumTeamSlot.SlotName.Slot4:
				this.Slot4.SetNewCard(newID);
				break;
			default:
				throw new ArgumentOutOfRangeException("slot");
			}
			SoundManager.PlaySFX(SoundModel.Instance.UpgradeBought, false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}

		public AlbumTeamSlot Slot1;

		public AlbumTeamSlot Slot2;

		public AlbumTeamSlot Slot3;

		public AlbumTeamSlot Slot4;

		private AlbumTeamSlot[] _teamSlots;

		private readonly Signal<CardID> _signalOnTeamChanged = new Signal<CardID>();
	}
}
