/*
 * Display states of a leveled card; Active has value 0, so it is the default value.
 */
using DG.Tweening;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Graphic.LeveledCards;
using UnityEngine;
using TMPro;

namespace Assets.Scripts.Graphic.LeveledCards
{
	public enum CardState{
		Active,
		NonActive,
		InDeck,
		Locked,
		InGame
	}
}
