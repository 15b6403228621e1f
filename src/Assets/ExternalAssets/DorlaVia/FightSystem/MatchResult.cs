/*
 * Outcome of a match; Undefined has value 0, so it is the default.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Match;

namespace Assets.ExternalAssets.DorlaVia.FightSystem
{
	public enum MatchResult
	{
		Undefined,
		Victory,
		Tie,
		Defeat
	}
}
