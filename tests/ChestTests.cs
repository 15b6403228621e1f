/*
 * Exercises the chest reward display inside a real window. Open builds a window prefab with a
 * ChestRewardsDisplay wired to buttons, animators, counter text, containers and four reward
 * prefabs, registers it with a WindowManager and gives the opened display a wooden chest. Set
 * hands the display a batch of rewards and makes the chest tappable. Tap, OpenChest and Play
 * simulate the player. Shown and Summary read the preview and summary containers, so assertions
 * can follow which reward object is active. The d and window fields are filled by Open, so every
 * fact that uses them calls Open first.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Core.Dough.View;
using Assets.Scripts.Data;
using Assets.Scripts.Graphic;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Objects.Chests;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Objects.Perks;
using DorlaVia.Server.Playfab;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class ChestTests : EngineTest
{
    /// <summary>
    /// Display in the opened window instance, not in the prefab built inside Open.
    /// </summary>
    ChestRewardsDisplay d;
    /// <summary>
    /// Opened window, used to close it and to search its hierarchy for reward components.
    /// </summary>
    WindowDetail window;

    // The chest window opened through WindowManager (the chest is the display's object); reward prefabs.
    void Open(int matches = 5)
    {
        // Load resets the saved data. The match count and tutorial flag set next are the
        // conditions the video-bonus fact varies.
        GlobalData.Load();
        GlobalData.StatsData.MatchesPlayedTotal = matches;
        GlobalData.HintsData.SoftCheckAllTutorialsPlayed = true;
        // Scene object carrying the components the display looks up. Its chest-opened clip is the
        // sound the first fact expects from the first tap.
        new GameObject("Game", typeof(PlayfabManager), typeof(LeveledCardPresets), typeof(SoundModel)).GetComponent<SoundModel>().ChestOpened = new AudioClip();
        // Two frames let the new components start before the window is built.
        Host.Steps(2);
        GameObject root = Host.CreatePrefab("W", null, typeof(RectTransform));
        // x is the prefab's display. The opened window is a separate instance, which is why d is
        // looked up again after OpenWindow.
        var x = Make<ChestRewardsDisplay>(root);
        (x.ChestButton, x.ChestAnimator, x.ChestAnimationControll) = (Add<Button>(x), Add<Animator>(x), Add<ChestAnimationControllerScript>(x));
        x.CounterText = Txt(root);
        x.CounterGameObject = x.CounterText.gameObject;
        (x.RewardPreviewContainerTransform, x.RewardContainerTransform) = (Make<RectTransform>(root), Make<RectTransform>(root));
        // The open-chest video object sits in the preview container, so Shown skips it and it is
        // the only child left after DeleteRewards.
        x.OpenChestVideoReward = Make<OpenChestVideoReward>(x.RewardPreviewContainerTransform.gameObject);
        x.OpenChestVideoReward.VideoButton = Add<Button>(x.OpenChestVideoReward);
        // Reward prefabs have no parent. The card is named "Card" so its summary clone reads
        // "Card(Clone)", next to the gift's currency display "C(Clone)".
        var card = Make<RewardedCardController>(null, "Card");
        Add<Animator>(card);
        (card.AmountText, card.ProgressBar) = (Txt(card.gameObject), Make<Image>(card.gameObject));
        var perk = Make<RewardedPerkCardController>(null);
        (perk.AmountText, perk.VideoButton) = (Txt(perk.gameObject), Btn(perk.gameObject));
        var coins = Make<CurrencyDisplay>(null);
        // The coin prefab carries an AfterLevelVideoReward, whose button visibility the video fact
        // checks.
        Add<AfterLevelVideoReward>(coins).VideoButton = Btn(coins.gameObject);
        var gift = Make<RewardVideoGiftCard>(null);
        (gift.CurrencyDisplay, gift.VideoButton) = (Make<CurrencyDisplay>(gift.gameObject, "C"), Btn(gift.gameObject));
        (x.CardRewardDisplayPrefab, x.PerkCardRewardDisplayPrefab, x.CurrencyRewardDisplayPrefab, x.GiftRewardDisplayPrefab) = (card.gameObject, perk.gameObject, coins.gameObject, gift.gameObject);
        // The registered path "Windows/W" matches PathToPrefab "W" below.
        Host.RegisterPrefab("Windows/W", root);
        var wm = new GameObject("WM").AddComponent<WindowManager>();
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.TestWnd, PathToPrefab = "W", Preload = WindowPreloadSetting.LoadAndStore });
        // One frame lets the manager preload the LoadAndStore window before it is opened.
        Host.Step();
        window = wm.OpenWindow(WindowID.TestWnd, null);
        d = window.RootGameObject.GetComponentInChildren<ChestRewardsDisplay>();
        var chest = ScriptableObject.CreateInstance<Chest>();
        chest.ChestID = ChestID.Wooden;
        d.SetChest(chest);
    }

    /// <summary>
    /// Creates an object named name under p, or with no parent when p is null, holding a T, and
    /// returns that T.
    /// </summary>
    static T Make<T>(GameObject p, string name = "R") where T : Component => Host.CreatePrefab(name, p?.transform, typeof(T)).GetComponent<T>();
    static T Add<T>(Component c) where T : Component => c.gameObject.AddComponent<T>();
    static TextMeshProUGUI Txt(GameObject p) => Make<TextMeshProUGUI>(p);
    static Button Btn(GameObject p) => Make<Button>(p);

    /// <summary>
    /// Coins are passed only when positive, otherwise null. Cards are Wizzard with amounts
    /// 1..cards, and perks are that many copies of Heal with amount 2. For example, Set(cards: 2,
    /// perks: 1) yields three shown rewards and a counter of "3". Returns the display's reward
    /// count.
    /// </summary>
    int Set(int cards, int perks = 0, long coins = 0, int gift = 0)
    {
        int n = d.SetRewards(coins > 0 ? new List<CurrencyAmount> { new CurrencyAmount(CurrencyID.Coins, coins) } : null,
            Enumerable.Range(1, cards).Select(i => new CardAmount(CardID.Wizzard, i)).ToList(), Enumerable.Repeat(new PerkCardAmount(PerkID.Heal, 2), perks).ToList(), gift);
        // Without this the chest button ignores the taps that Tap sends.
        d.ChestInteractable = true;
        return n;
    }

    // A player's tap; the shown reward's reveal animation has ended unless told otherwise.
    bool Tap(bool revealEnded = true)
    {
        // Forcing the shown reward's Animator to "Finished" lets a tap advance to the next reward.
        // Tap(false) leaves the reveal running, which the first fact uses to get the 2x speed-up.
        if (revealEnded && Shown && Shown.GetComponent<Animator>() is Animator a)
            a.SetState("Finished");
        // Click reports whether the button took the click. A false result is how tests see that
        // the chest has stopped accepting taps.
        bool clicked = Host.Click(d.ChestButton);
        Host.Step();
        return clicked;
    }

    // The first tap, then the open animation ends.
    void OpenChest()
    {
        Tap();
        // No clip actually plays, so the end of the open animation is signalled by hand.
        d.ChestAnimationControll.OnOpenAnimationEnd();
    }

    void Play()
    {
        OpenChest();
        // Keeps tapping until the chest refuses a click, which ends the round.
        while (Tap()) { }
    }

    static IEnumerable<GameObject> Kids(Transform t) => t.Cast<Transform>().Select(c => c.gameObject);
    /// <summary>
    /// First active preview child other than the open-chest video object, or null when none is
    /// shown.
    /// </summary>
    GameObject Shown => Kids(d.RewardPreviewContainerTransform).FirstOrDefault(o => o.activeSelf && o != d.OpenChestVideoReward.gameObject);
    IEnumerable<GameObject> Summary(bool active) => Kids(d.RewardContainerTransform).Where(o => o.activeSelf == active);

    /// <summary>
    /// One full round: 2 cards and 1 perk give three rewards revealed in order and then moved to
    /// the summary.
    /// </summary>
    [Fact]
    public void TapsOpenTheChestRevealEachRewardSpeedUpARevealThenSummarize()
    {
        Open();
        int done = 0;
        d.OnAnimationDoneSignal.AddListener(() => done++);
        Assert.Equal((3, "3"), (Set(cards: 2, perks: 1), d.CounterText.text));
        // Both taps are accepted, yet the chest sound is recorded once, so the tap made while the
        // chest is opening does not replay it.
        Assert.True(Tap() && Tap());
        Assert.Equal(new[] { SoundModel.Instance.ChestOpened }, SoundManager.Played);
        d.ChestAnimationControll.OnOpenAnimationEnd();
        var order = new List<GameObject> { Shown };
        var anim = Shown.GetComponent<Animator>();
        // A tap during a reveal doubles the Animator speed and keeps the same reward shown. The
        // counter has already dropped from 3 to 2 for that reward.
        Assert.True(Tap(false));
        Assert.Equal((2f, order[0], "2"), (anim.speed, Shown, d.CounterText.text));
        Tap();
        order.Add(Shown);
        Tap();
        order.Add(Shown);
        // After the third reveal the counter is hidden, and the chest Animator has received three
        // "tap" triggers.
        Assert.Equal((false, 3), (d.CounterGameObject.activeSelf, d.ChestAnimator.TriggersSet.Count(t => t == "tap")));
        Tap();
        // The summary fills one reward at a time: after 0.45 s only the first reward is there, and
        // after 1.05 s all three are there in reveal order.
        Host.RunFor(0.45f);
        Assert.Equal(new[] { order[0] }, Summary(true));
        Host.RunFor(0.6f);
        Assert.Equal(order, Summary(true));
        // When the summary ends, the done signal has fired once and the chest is marked empty.
        // Further taps are refused, and the speed-up is reset to 1.
        Assert.Equal((1, true, false, 1f, true), (done, d.ChestAnimator.GetBool("empty"), Tap(), anim.speed, anim.GetBool("summary")));
    }

    [Fact]
    public void ANewRoundReusesTheDisplaysHidesSurplusOnesAndNeedsEveryPrefabButTheGifts()
    {
        Open();
        Set(cards: 3, coins: 10);
        Play();
        // A second round returns only the new count, while the three card displays from the first
        // round stay in the container and none is shown yet.
        Assert.Equal(1, Set(cards: 1));
        Assert.Equal(3, d.RewardPreviewContainerTransform.GetComponentsInChildren<RewardedCardController>(true).Length);
        Assert.Equal(("1", null), (d.CounterText.text, Shown));
        // With no gift prefab a gift value is still accepted and the count stays 1. With no card
        // prefab, Set throws.
        d.GiftRewardDisplayPrefab = null;
        Assert.Equal(1, Set(cards: 1, gift: 30));
        d.CardRewardDisplayPrefab = null;
        Assert.Throws<System.Exception>(() => Set(cards: 1));
    }

    [Fact]
    public void VideoBonusesShowOnlyWithAReadyAdAndTheirConditions()
    {
        Open(matches: 3);
        // With no ready ad the gift is left out, so perk plus coins count 2. Once an ad is ready
        // the gift adds a third reward.
        Assert.Equal(2, Set(cards: 0, perks: 1, coins: 10, gift: 30));
        Advertisement.MakeReadyForTest();
        Assert.Equal(3, Set(cards: 0, perks: 1, coins: 10, gift: 30));
        (bool, bool) Videos() => (Root<RewardedPerkCardController>().VideoButton.gameObject.activeSelf, Root<AfterLevelVideoReward>().VideoButton.gameObject.activeSelf);
        Assert.Equal((true, true), Videos());
        // At two matches played, both the perk and coin video buttons are hidden.
        GlobalData.StatsData.MatchesPlayedTotal = 2;
        Assert.Equal(2, Set(cards: 0, perks: 1, coins: 10)); // no gift value: the kept gift card is left out
        Assert.Equal((false, false), Videos());
        GlobalData.StatsData.MatchesPlayedTotal = 3;
        // With tutorials not all played, only the coin video button is hidden.
        GlobalData.HintsData.SoftCheckAllTutorialsPlayed = false;
        Set(cards: 0, perks: 1, coins: 10);
        Assert.Equal((true, false), Videos());
    }

    T Root<T>() where T : Component => window.RootGameObject.GetComponentInChildren<T>(true);

    [Fact]
    public void GiftCoinsJoinTheSummaryOpenChestVideoShowsWhenNothingIsHiddenHidingCleansUp()
    {
        Open();
        Advertisement.MakeReadyForTest();
        // One card and a 30-coin gift with an ad ready. OpenChest shows the card and the next tap
        // shows the gift, leaving the counter at "0".
        Set(cards: 1, gift: 30);
        OpenChest();
        Tap();
        var gift = Shown.GetComponent<RewardVideoGiftCard>();
        Assert.Equal("0", d.CounterText.text);
        // The tap after the last reveal shows the open-chest video offer, hides the counter and
        // disables the chest.
        Assert.True(Tap());
        Assert.True(d.OpenChestVideoReward.gameObject.activeSelf);
        Assert.False(d.CounterGameObject.activeSelf || d.ChestButton.interactable);
        // Watching the gift video adds the gift's currency display to the summary after the card.
        Assert.True(Host.Click(gift.VideoButton));
        Host.RunFor(1f);
        Assert.Equal(new[] { "Card(Clone)", "C(Clone)" }, Summary(true).Select(o => o.name));
        // Closing the window removes the gift currency display from the summary.
        window.WindowController.CloseWindow();
        Host.Step();
        Assert.DoesNotContain(Summary(true), o => o.GetComponent<CurrencyDisplay>());
        SoundManager.Played.Clear();
        // Invoking onClick directly skips the interactable check. Even so, no chest sound plays
        // after the round has ended.
        d.ChestButton.onClick.Invoke();
        d.ChestAnimationControll.OnOpenAnimationEnd();
        Assert.Empty(SoundManager.Played);
        Advertisement.MakeReadyForTest();
        Assert.Equal(2, Set(cards: 1, gift: 30)); // the watched gift card is offered again
    }

    [Fact]
    public void GiftCoinsStartingTheSummaryDisableTheChest()
    {
        Open();
        Advertisement.MakeReadyForTest();
        // The gift video watched while the summary is starting must itself disable the chest, as
        // the refused tap shows.
        d.OpenChestVideoReward.AutoActivateSelfAllowed = false; // no open-chest bonus
        Set(cards: 1, gift: 30);
        OpenChest();
        Tap();
        Assert.True(Host.Click(Shown.GetComponent<RewardVideoGiftCard>().VideoButton));
        Host.RunFor(0.2f);
        Assert.False(Tap());
        Host.RunFor(1f);
        Assert.Equal(new[] { "Card(Clone)", "C(Clone)" }, Summary(true).Select(o => o.name));
    }

    [Fact]
    public void ClearRewardsStartsAFreshRoundAndDeleteRewardsDestroysEveryRewardObject()
    {
        Open();
        Set(cards: 1, perks: 1);
        Play();
        Set(cards: 1, perks: 1, coins: 5, gift: 3); // hidden displays in the preview container
        // After ClearRewards, the hidden displays from the earlier Set no longer count, so one
        // card and one perk give 2.
        d.ClearRewards();
        Assert.Equal(2, Set(cards: 1, perks: 1));
        Play();
        Host.RunFor(1f);
        Assert.Equal(2, Summary(true).Count());
        Advertisement.MakeReadyForTest();
        Assert.Equal(4, Set(cards: 1, perks: 1, coins: 5, gift: 3));
        // DeleteRewards destroys every reward child in both containers. Unity completes
        // Object.Destroy after the frame, hence the Step before checking.
        d.DeleteRewards();
        Host.Step();
        Assert.Equal(new[] { d.OpenChestVideoReward.gameObject }, Kids(d.RewardPreviewContainerTransform).Concat(Kids(d.RewardContainerTransform)));
    }

    [Fact]
    public void ChestSlotAnimationSetsTheIconAndHidesAfterAnimLen()
    {
        var slot = new GameObject("Slot").AddComponent<ChestSlotAnimation>();
        slot.ChestIcon = Add<Image>(slot);
        var icon = new Sprite();
        // Animate(null) after an icon keeps the earlier sprite. The slot stays active until
        // AnimLen has passed, then hides.
        slot.Animate(icon);
        slot.Animate(null);
        Host.RunFor(slot.AnimLen - 0.05f);
        Assert.Equal((icon, true), (slot.ChestIcon.sprite, slot.gameObject.activeSelf));
        Host.RunFor(0.1f);
        Assert.False(slot.gameObject.activeSelf);
    }
}
