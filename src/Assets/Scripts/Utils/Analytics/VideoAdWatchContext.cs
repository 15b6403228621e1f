/*
 * Lists contexts in which a video ad is watched, numbered 0 to 19 with no gaps.
 */
namespace Assets.Scripts.Utils.Analytics
{
    public enum VideoAdWatchContext
    {
        ChestSpeedUp,
        AfterLevelReward,
        ReviveOffer,
        FreeCoinsDouble,
        ChestCoinsDouble,
        ChestRewardDouble,
        FreeCommonCard,
        FreeRareCard,
        PiggyFeed,
        DailyRewardDouble,
        DailyQuestDouble,
        ChestWoodenGift,
        /// <summary>
        /// The explicit 12, 17 and 19 equal what implicit numbering gives; inserting a member
        /// earlier would give two names one number.
        /// </summary>
        ChestSilverGift = 12,
        ChestGoldGift,
        ChestDiamondGift,
        FreeRareCard_Instant,
        RewardedChestGift,
        FoodOffer = 17,
        PerkChestRewardDouble,
        ChestInstantSpeedUp = 19
    }
}
