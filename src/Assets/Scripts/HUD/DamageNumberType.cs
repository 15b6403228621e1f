/*
 * Kinds of damage number shown by the HUD; Damage has value 0 and is the default.
 */
using Fabric;
using UnityEngine;

namespace Assets.Scripts.HUD
{
	public enum DamageNumberType
	{
		Damage,
		Heal,
		Critical,
		SuddenDeath,
		Poison,
		Fire
	}
}
