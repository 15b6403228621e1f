/*
 * Enumerates onboarding steps in declaration order: tutorial steps, then match steps, then mistake
 * steps, name dialog events and crash markers. Values are implicit and sequential, so inserting a
 * member shifts every later value.
 */
namespace Assets.Scripts.Utils.Analytics
{
    public enum OnboardingStep
    {
        /// <summary>
        /// The first number groups steps (0 for the tutorial, 1 to 5 for matches 1 to 5) and the
        /// second orders them; the leading underscore is needed because identifiers cannot start
        /// with a digit.
        /// </summary>
        _0_01_TutWelcomeStranger,
        _0_02_TutHereIsEnemy,
        _0_03_TutHereIsOrb,
        _0_04_TutOrbDealsDmg,
        _0_05_TutPromptShootAtEnemy,
        _0_06_TutShotAtEnemySuccesful,
        _0_07_TutDestroyBothEnemies,
        _0_08_TutGoalIsOpened,
        _0_09_TutGoalDamagesAllEnemies,
        _0_10_TutPromptShootAtGoal,
        _0_11_TutShotAtGoalSuccessful,
        _0_12_TutNowYouKnowHowToPlay,
        _1_01_Match1Started,
        _1_02_Match1Won,
        _1_03_Match1AfterLevelContinue,
        _1_04_TutChestShow,
        _1_05_TutChestWaitOrSpeedUp,
        _1_06_TutChestClaimed,
        _1_07_TutAlbumShow,
        _1_08_TutAlbumSelectThisPlayer,
        _1_09_TutAlbumClickUpgrade,
        _1_10_TutAlbumCloseUpgradeWindow,
        _1_11_TutStartMatch2,
        _2_01_Match2Started,
        _2_02_Match2Won,
        _2_03_Match2AfterLevelContinue,
        _2_04_TutChestShow,
        _2_05_TutChestWaitOrSpeedUp,
        _2_06_TutChestClaimed,
        _3_01_Match3Started,
        _3_02_Match3Won,
        _3_03_Match3AfterLevelContinue,
        _4_01_Match4Started,
        _4_02_Match4Won,
        _4_03_Match4AfterLevelContinue,
        _5_01_Match5Started,
        _5_02_Match5Won,
        _5_03_Match5AfterLevelContinue,

        /// <summary>
        /// Mistake entries reuse the number of the step they pair with, e.g. _mistake_0_05 with
        /// _0_05; they take values 38 to 44.
        /// </summary>
        _mistake_0_05_BadShotAtEnemy,
        _mistake_0_10_BadShotAtGoal,
        _mistake_1_01_Match1Lost,
        _mistake_2_01_Match2Lost,
        _mistake_3_01_Match3Lost,
        _mistake_4_01_Match4Lost,
        _mistake_5_01_Match5Lost,

        /// <summary>
        /// Counting continues from the mistakes, so NameDialog_Shown is 45 and Skip is 50.
        /// </summary>
        NameDialog_Shown,
        NameDialog_Submit,
        NameDialog_NameValid,
        NameDialog_NameAvailable,
        NameDialog_Skip,
        Skip,

        /// <summary>
        /// These crash markers take values 51 and 52.
        /// </summary>
        TutCrashedAlbum,
        TutCrashedChest,
    }
}
