/*
 * Identifies one of the two players, master or client; MasterPlayer is the default.
 */
using UnityEngine;
using Assets.Scripts.Match;

namespace Assets.Scripts.Match
{
	public enum OwnerEnum
	{
		MasterPlayer,
		ClientPlayer
	}
}
