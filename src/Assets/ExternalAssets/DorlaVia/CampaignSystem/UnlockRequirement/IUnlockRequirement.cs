/*
 * Contract for a campaign unlock condition that links to a campaigns manager and reports Unlocked
 * and Progress.
 */
using System;

namespace Assets.ExternalAssets.DorlaVia.CampaignSystem.UnlockRequirement
{
	public interface IUnlockRequirement
	{
		bool IsEnabled { get; }
		void LinkToSourceObject(CampaignsManager campaignsManager);
		void UnlinkFromSourceObject();
		bool Unlocked { get; }
		float Progress { get; }
	}
}
