/*
 * Serializable pair linking a perk identifier to the sprite shown for it.
 */
using System;
using Assets.Scripts.Objects.Perks;
using UnityEngine;

namespace Assets.Scripts.Playfab.Data
{
	[Serializable]
	public struct IconID
	{
		public PerkID perkID;
		public Sprite perkSprite;
	}
}
