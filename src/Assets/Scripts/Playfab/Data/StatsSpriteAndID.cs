/*
 * Serializable struct holding one sprite, so Unity can store it in fields.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Playfab.Data
{
	[Serializable]
	public struct StatsSpriteAndID
	{
		public Sprite Image;
	}
}
