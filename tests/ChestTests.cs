using System;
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
    ChestRewardsDisplay d;
    WindowManager wm;
    WindowDetail window;

    // The ad stand-in keeps a readied ad until one is shown, also across tests.
    public ChestTests()
    {
        while (Advertisement.IsReady()) Advertisement.Show(null, null);
    }

    // The chest window (display, chest button/animator/open event on one object, counter, containers, open-chest video) opened
    // through WindowManager; reward prefabs with the fields their code needs (coins with an Animator).
    void Open(ChestID chest = ChestID.Wooden, int matches = 5, bool tutorials = true)
    {
        GlobalData.Load();
        GlobalData.StatsData.MatchesPlayedTotal = matches;
        GlobalData.HintsData.SoftCheckAllTutorialsPlayed = tutorials;
        var game = new GameObject("Game", typeof(PlayfabManager), typeof(LeveledCardPresets), typeof(SoundModel));
        game.GetComponent<SoundModel>().ChestOpened = new AudioClip { name = "open" };
        Host.Steps(2);
        GameObject root = Host.CreatePrefab("W", null, typeof(RectTransform));
        var g = Host.CreatePrefab("D", root.transform, typeof(ChestRewardsDisplay), typeof(Button), typeof(Animator), typeof(ChestAnimationControllerScript));
        var x = g.GetComponent<ChestRewardsDisplay>();
        (x.ChestButton, x.ChestAnimator, x.ChestAnimationControll) = (g.GetComponent<Button>(), g.GetComponent<Animator>(), g.GetComponent<ChestAnimationControllerScript>());
        x.CounterGameObject = Host.CreatePrefab("N", root.transform);
        x.CounterText = Txt(x.CounterGameObject);
        x.RewardPreviewContainerTransform = (RectTransform)Host.CreatePrefab("P", root.transform, typeof(RectTransform)).transform;
        x.RewardContainerTransform = (RectTransform)Host.CreatePrefab("S", root.transform, typeof(RectTransform)).transform;
        x.OpenChestVideoReward = Host.CreatePrefab("O", x.RewardPreviewContainerTransform, typeof(Button), typeof(OpenChestVideoReward)).GetComponent<OpenChestVideoReward>();
        x.OpenChestVideoReward.VideoButton = x.OpenChestVideoReward.GetComponent<Button>();
        var card = Host.CreatePrefab("Card", null, typeof(RewardedCardController)).GetComponent<RewardedCardController>();
        (card.AmountText, card.ProgressBar) = (Txt(card.gameObject), Host.CreatePrefab("B", card.transform, typeof(Image)).GetComponent<Image>());
        var perk = Host.CreatePrefab("Perk", null, typeof(RewardedPerkCardController)).GetComponent<RewardedPerkCardController>();
        (perk.AmountText, perk.VideoButton) = (Txt(perk.gameObject), Btn(perk.gameObject));
        var coins = Host.CreatePrefab("Coins", null, typeof(CurrencyDisplay), typeof(AfterLevelVideoReward), typeof(Animator));
        coins.GetComponent<AfterLevelVideoReward>().VideoButton = Btn(coins);
        var gift = Host.CreatePrefab("Gift", null, typeof(RewardVideoGiftCard)).GetComponent<RewardVideoGiftCard>();
        (gift.CurrencyDisplay, gift.VideoButton) = (Host.CreatePrefab("C", gift.transform, typeof(CurrencyDisplay)).GetComponent<CurrencyDisplay>(), Btn(gift.gameObject));
        (x.CardRewardDisplayPrefab, x.PerkCardRewardDisplayPrefab, x.CurrencyRewardDisplayPrefab, x.GiftRewardDisplayPrefab) = (card.gameObject, perk.gameObject, coins, gift.gameObject);
        Host.RegisterPrefab("Windows/W", root);
        wm = new GameObject("WM").AddComponent<WindowManager>();
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.TestWnd, PathToPrefab = "W", Preload = WindowPreloadSetting.LoadAndStore });
        Host.Step();
        window = wm.OpenWindow(WindowID.TestWnd, null);
        d = window.RootGameObject.GetComponentInChildren<ChestRewardsDisplay>();
        var c = ScriptableObject.CreateInstance<Chest>();
        c.ChestID = chest;
        d.SetChest(c);
    }

    static TextMeshProUGUI Txt(GameObject p) => Host.CreatePrefab("T", p.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
    static Button Btn(GameObject p) => Host.CreatePrefab("V", p.transform, typeof(Button)).GetComponent<Button>();
    static List<CurrencyAmount> Coins(long n) => new List<CurrencyAmount> { new CurrencyAmount(CurrencyID.Coins, n) };

    int Set(int cards, int perks = 0, long coins = 0, int gift = 0)
    {
        int n = d.SetRewards(coins > 0 ? Coins(coins) : null, Enumerable.Range(1, cards).Select(i => new CardAmount(CardID.Wizzard, i)).ToList(),
            Enumerable.Repeat(new PerkCardAmount(PerkID.Heal, 2), perks).ToList(), gift);
        d.ChestInteractable = true;
        return n;
    }

    // A player's tap; the shown reward's reveal animation has ended unless told otherwise.
    bool Tap(bool revealEnded = true)
    {
        if (revealEnded && Shown && Shown.GetComponent<Animator>() is Animator a)
            a.SetState("Finished");
        bool clicked = Host.Click(d.ChestButton);
        Host.Step();
        return clicked;
    }

    // Opens the chest and taps until the summary starts.
    void Play()
    {
        Tap();
        d.ChestAnimationControll.OnOpenAnimationEnd();
        while (Tap()) { }
    }

    GameObject Shown => d.RewardPreviewContainerTransform.Cast<Transform>().Select(t => t.gameObject).FirstOrDefault(o => o.activeSelf && o != d.OpenChestVideoReward.gameObject);
    IEnumerable<GameObject> Summary(bool active) => d.RewardContainerTransform.Cast<Transform>().Select(t => t.gameObject).Where(o => o.activeSelf == active);

    [Fact]
    public void TapsOpenTheChestRevealEachRewardThenSummarize()
    {
        Open();
        int done = 0;
        d.OnAnimationDoneSignal.AddListener(() => done++);
        Assert.Equal(3, Set(cards: 2, perks: 1));
        Assert.Equal("3", d.CounterText.text);
        Assert.True(Tap());
        Assert.Same(SoundModel.Instance.ChestOpened, SoundManager.Played.Last());
        Assert.True(Tap());
        Assert.Null(Shown);
        d.ChestAnimationControll.OnOpenAnimationEnd();
        var order = new List<GameObject> { Shown };
        Assert.Equal("2", d.CounterText.text);
        Tap();
        order.Add(Shown);
        Assert.Equal(new[] { order[0] }, Summary(false));
        Tap();
        order.Add(Shown);
        Assert.False(d.CounterGameObject.activeSelf);
        Assert.Equal(new[] { "tap", "tap", "tap" }, d.ChestAnimator.TriggersSet.Where(t => t == "tap"));
        Tap();
        Assert.Equal(new[] { order[0] }, Summary(true));
        Host.RunFor(0.45f);
        Assert.Single(Summary(true));
        Host.RunFor(0.6f);
        Assert.Equal(order, Summary(true));
        Assert.Equal(1, done);
        Assert.True(d.ChestAnimator.GetBool("empty"));
        Assert.False(Tap());
    }

    [Fact]
    public void ATapDuringARevealOnlySpeedsItUp()
    {
        Open();
        Set(cards: 0, coins: 10);
        Tap();
        d.ChestAnimationControll.OnOpenAnimationEnd();
        GameObject coins = Shown;
        Animator anim = coins.GetComponent<Animator>();
        Tap(false);
        Assert.Equal((2f, coins), (anim.speed, Shown));
        Tap();
        Assert.Equal(new[] { coins }, Summary(true));
        Assert.Equal(1f, anim.speed);
        Assert.True(anim.GetBool("summary"));
    }

    [Fact]
    public void ANewRoundReusesTheDisplaysHidesSurplusOnesAndNeedsEveryPrefab()
    {
        Open();
        Set(cards: 3, coins: 10);
        Play();
        Assert.Equal(1, Set(cards: 1));
        var cards = window.RootGameObject.GetComponentsInChildren<RewardedCardController>(true);
        Assert.Equal(3, cards.Length);
        Assert.All(cards, c => Assert.Same(d.RewardPreviewContainerTransform, c.transform.parent));
        Assert.Equal("1", d.CounterText.text);
        d.CardRewardDisplayPrefab = null;
        Assert.Throws<Exception>(() => Set(cards: 1));
    }

    [Fact]
    public void VideoBonusesShowOnlyWithAReadyAdAndTheirConditions()
    {
        Open(ChestID.Wooden, matches: 3);
        Assert.Equal(2, Set(cards: 0, perks: 1, coins: 10, gift: 30));
        Advertisement.MakeReadyForTest();
        Assert.Equal(3, Set(cards: 0, perks: 1, coins: 10, gift: 30));
        (bool, bool) Videos() => (Root<RewardedPerkCardController>().VideoButton.gameObject.activeSelf, Root<AfterLevelVideoReward>().VideoButton.gameObject.activeSelf);
        Assert.Equal((true, true), Videos());
        GlobalData.StatsData.MatchesPlayedTotal = 2;
        Set(cards: 0, perks: 1, coins: 10);
        Assert.Equal((false, false), Videos());
        GlobalData.StatsData.MatchesPlayedTotal = 3;
        GlobalData.HintsData.SoftCheckAllTutorialsPlayed = false;
        Set(cards: 0, perks: 1, coins: 10);
        Assert.Equal((true, false), Videos());
    }

    T Root<T>() where T : Component => window.RootGameObject.GetComponentInChildren<T>(true);

    [Fact]
    public void GiftCoinsJoinTheSummaryAndTheOpenChestVideoIsOfferedWhenNothingIsHidden()
    {
        Open();
        Advertisement.MakeReadyForTest();
        Set(cards: 1, gift: 30);
        Tap();
        d.ChestAnimationControll.OnOpenAnimationEnd();
        Tap();
        var gift = Shown.GetComponent<RewardVideoGiftCard>();
        Assert.Equal("0", d.CounterText.text);
        Assert.True(Tap());
        Assert.True(d.OpenChestVideoReward.gameObject.activeSelf);
        Assert.False(d.CounterGameObject.activeSelf || d.ChestButton.interactable);
        Assert.True(Host.Click(gift.VideoButton));
        Host.RunFor(1f);
        Assert.Equal(new[] { "Card(Clone)", "C(Clone)" }, Summary(true).Select(o => o.name));
        Assert.True(d.ChestAnimator.GetBool("empty"));
        wm.CloseWindow(window);
        Host.Step();
        Assert.DoesNotContain(Summary(true), o => o.GetComponent<CurrencyDisplay>());
        int sounds = SoundManager.Played.Count;
        d.ChestButton.onClick.Invoke();
        d.ChestAnimationControll.OnOpenAnimationEnd();
        Assert.Equal(sounds, SoundManager.Played.Count);
    }

    [Fact]
    public void ClearRewardsStartsAFreshRoundAndDeleteRewardsDestroysEveryRewardObject()
    {
        Open();
        Set(cards: 1, perks: 1);
        Play();
        d.ClearRewards();
        Assert.Equal(2, Set(cards: 1, perks: 1));
        Play();
        Host.RunFor(1f);
        Assert.Equal(2, Summary(true).Count());
        Advertisement.MakeReadyForTest();
        Assert.Equal(4, Set(cards: 1, perks: 1, coins: 5, gift: 3));
        d.DeleteRewards();
        Host.Step();
        Assert.DoesNotContain(window.RootGameObject.GetComponentsInChildren<Component>(true), c => c is RewardedCardController || c is VideoRewardBehaviour && !(c is OpenChestVideoReward) || c is CurrencyDisplay);
    }

    [Fact]
    public void ChestSlotAnimationSetsTheIconAndHidesAfterAnimLen()
    {
        var slot = new GameObject("Slot").AddComponent<ChestSlotAnimation>();
        slot.ChestIcon = new GameObject("Icon", typeof(Image)).GetComponent<Image>();
        Sprite icon = Host.RegisterSprite("Chests/gold");
        slot.Animate(icon);
        slot.Animate(null);
        Host.RunFor(slot.AnimLen - 0.05f);
        Assert.Equal((icon, true), (slot.ChestIcon.sprite, slot.gameObject.activeSelf));
        Host.RunFor(0.1f);
        Assert.False(slot.gameObject.activeSelf);
    }
}
