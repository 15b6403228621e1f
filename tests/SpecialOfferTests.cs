/*
 * Opens SpecialOfferWindow through WindowManager with a RewardPack or an OfferWrapper as context.
 * It checks the tabs the window builds, the bundle, chest or card it shows and its countdown text.
 * It also checks how timer expiry removes tabs or closes the window, plus closing, purchasing,
 * analytics and the saved state. The constructor builds the window prefab from parts under one
 * root and registers it, along with a local bundle "p" of 500 coins that the pack refers to by ID.
 * Game events are collected in events, so close and purchase assertions read that list.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Core.Dough.Rewarding;
using Assets.Scripts.Core.Dough.View;
using Assets.Scripts.Core.View.Screen;
using Assets.Scripts.Data;
using Assets.Scripts.Data.Offers;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Graphic.Offers;
using Assets.Scripts.Objects.Chests;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Playfab.ServerSpecialOfferManager;
using Assets.Scripts.Timers;
using Assets.Scripts.WindowsV2;
using DorlaVia.Purchasing.TMPro;
using DorlaVia.Server.Playfab;
using DorlaVia.Timer;
using Firebase.Analytics;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using S = Assets.ExternalAssets.DorlaVia.View.Window.WindowDetail.WindowState;
using Kind = Assets.Scripts.Playfab.ServerSpecialOfferManager.ServerSpecialOffer.ServerSpecialOfferType;
using O = Assets.Scripts.Graphic.Offers.OfferType;

public class SpecialOfferTests : EngineTest
{
    readonly WindowManager wm;
    readonly TimerManagerCore timers;
    /// <summary>
    /// One entry per game event: its id and screen joined by a space.
    /// </summary>
    readonly List<string> events = new List<string>();
    SpecialOfferWindowController w;
    WindowDetail d;

    // Managers, OfferManager + timer, local bundle "p" = 500 coins; the window prefab.
    public SpecialOfferTests()
    {
        GlobalData.Load();
        var game = new GameObject("Game", typeof(Game), typeof(PlayfabManager), typeof(TimerManager), typeof(ServerSpecialOfferTimers), typeof(Currency), typeof(LeveledCardPresets));
        timers = game.GetComponent<TimerManager>().tm;
        game.GetComponent<Currency>().Bundles.Add(new BundleInfo { ID = "p", ContentCurrencies = { new CurrencyAmount(CurrencyID.Coins, 500) } });
        new GameObject("Offers", typeof(TimerController), typeof(OfferManager));
        GameObject root = Host.CreatePrefab("SO", null, typeof(RectTransform), typeof(SpecialOfferWindowController));
        // Creates a child prefab under the window root holding T plus any extra components, and
        // returns its T.
        T Part<T>(params System.Type[] more) => Host.CreatePrefab("P", root.transform, more.Append(typeof(T)).ToArray()).GetComponent<T>();
        var c = root.GetComponent<SpecialOfferWindowController>();
        c.Title = Part<Localize>(typeof(TextMeshProUGUI));
        c.SpecialOfferTerm.Term = "Offers/SpecialOffer";
        c.StarterPackTerm.Term = "Offers/StarterPack";
        c.TimeText = Part<TextMeshProUGUI>();
        c.PercentualDiscount = Part<TextMeshProUGUI>();
        c.CloseButton = Part<Button>();
        c.IAPPurchaseButton = Part<PurchaseButtonTMP>(typeof(Button));
        c.PurchaseButton = c.IAPPurchaseButton.GetComponent<Button>();
        // Both purchase controls start off so the first test can show that opening a pack turns
        // them on.
        c.PurchaseButton.interactable = c.IAPPurchaseButton.enabled = false;
        c.OfferButtonsRoot = root.transform;
        c.SpecialOfferGO = Host.CreatePrefab("Bundle", root.transform);
        c.Item1 = Part<OfferItem>();
        c.Item2 = Part<OfferItem>();
        c.Item1.Display = Part<CurrencyDisplay>();
        c.Item2.Display = Part<CurrencyDisplay>();
        c.ChestOffer = Part<ChestOfferDisplay>();
        c.ChestOffer.ChestImage = Part<Image>();
        Chest gold = ScriptableObject.CreateInstance<Chest>();
        gold.ChestID = ChestID.Gold;
        // This sprite name is what the chest tab is expected to show for ChestContent Gold.
        gold.ChestClosedIcon = new Sprite { name = "gold" };
        c.ChestOffer.Chests.Add(gold);
        c.CardOffer = Part<CardOfferDisplay>();
        c.CardOffer.Card = Part<HeroCardController>();
        c.CardOffer.AmountText = Part<TextMeshProUGUI>();
        var tab = c.OfferButtonPrefab = Host.CreatePrefab("Tab", null, typeof(Button), typeof(OffersTabButton)).GetComponent<OffersTabButton>();
        tab.Button = tab.GetComponent<Button>();
        tab.Bg = Host.CreatePrefab("Bg", tab.transform);
        Host.RegisterPrefab("Windows/SO", root);
        wm = new GameObject("WM").AddComponent<WindowManager>();
        // One test switches this to LoadAndStore so a stored instance is opened again.
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.SpecialOfferWindow, PathToPrefab = "SO", Preload = WindowPreloadSetting.LoadAndDestroy });
        Game.Instance.OnGameEventSignal.AddListener((id, on, screen) => events.Add(id + " " + screen));
        Host.Steps(2);
    }

    /// <summary>
    /// 30 % off, two hours, a return to Album after purchase, and rewards of 100 coins and 10
    /// diamonds; ID "p" links it to the local bundle.
    /// </summary>
    static RewardPack Pack(RewardPack.RewardPackType type = 0) => new RewardPack
    {
        ID = "p", Type = type, PercentDiscount = 30, HourDuration = 2, AfterPurchaseReturn = ScreenID.Album,
        Rewards = new[] { R(CurrencyID.Coins, 100), R(CurrencyID.Diamonds, 10) },
    };

    static Reward R(CurrencyID id, long value) => new Reward { CurrencyAmount = new CurrencyAmount(id, value) };

    /// <summary>
    /// Every server offer gets the gold chest and three Wizzard cards, so any tab can show either
    /// content.
    /// </summary>
    static OfferWrapper Wrap(RewardPack pack, params (string id, Kind kind)[] offers) => new OfferWrapper(pack, offers.Select(o =>
        new ServerSpecialOffer { ID = o.id, Type = o.kind, ChestContent = ChestID.Gold, CardContent = CardID.Wizzard, CardAmount = 3 }).ToList());

    void Open(object context)
    {
        d = wm.OpenWindow(WindowID.SpecialOfferWindow, null, context);
        w = (SpecialOfferWindowController)d.WindowController;
    }

    /// <summary>
    /// Advances time in half-second steps.
    /// </summary>
    static void Run(float seconds) => Host.RunFor(seconds, 0.5f);

    void Tab(int i)
    {
        // Clicks tab i, then steps so the window reacts before assertions.
        Host.Click(w.OfferButtons[i].Button);
        Host.Step();
    }

    [Fact]
    public void PackShowsOneBundleTabAndRunsTimer()
    {
        Open(Pack());
        Host.Step();
        Assert.Equal(O.CoinsDiamonds, Assert.Single(w.OfferButtons).Type);
        // The first item shows the bundle's 500 coins rather than the pack's 100; the second shows
        // 10, as in the pack's diamond reward.
        Assert.Equal(new long[] { 500, 10 }, new[] { w.Item1, w.Item2 }.Select(i => i.Display.Amount.Value));
        Assert.Contains(Host.Logs, l => l.type == LogType.Error && l.message.Contains("Bundle p"));
        Assert.Equal(("Special offer", "-30%", "p", true, true), (w.Title.GetComponent<TMP_Text>().text, w.PercentualDiscount.text,
            w.IAPPurchaseButton.ProductID, w.IAPPurchaseButton.enabled, w.PurchaseButton.interactable));
        Assert.Equal("2h 00m", w.TimeText.text);
        // Two hours minus 61 s leaves 1 h 58 min 59 s, shown truncated as "1h 58m".
        Run(61);
        Assert.Equal("1h 58m", w.TimeText.text);
    }

    [Fact]
    public void ReopenKeepsRunningTimer_StarterPackTitle()
    {
        Open(Pack());
        // After 120 s, reopening with a starter pack keeps the timer at 1h 58m instead of
        // restarting two hours; only the title changes.
        Host.RunFor(120f, 1f);
        Host.Click(w.CloseButton);
        Open(Pack(RewardPack.RewardPackType.StarterPack));
        Host.Step();
        Assert.Equal(("Starter pack", "1h 58m"), (w.Title.GetComponent<TMP_Text>().text, w.TimeText.text));
    }

    [Fact]
    public void WrapperTabsSwitchDisplayMarkAndCountdown()
    {
        timers.StartTimer("card", 100);
        timers.StartTimer("chest", 50);
        Open(Wrap(Pack(), ("card", Kind.TailoredCard), ("chest", Kind.Chest)));
        // The pack tab comes first, then one tab per server offer in the given order.
        Assert.Equal(new[] { O.CoinsDiamonds, O.Cards, O.Chest }, w.OfferButtons.Select(b => b.Type));
        Tab(2);
        // The chest tab hides the bundle, shows the gold chest and counts down its own 50 s timer.
        Assert.Equal((false, true, "gold", "50s"), (w.SpecialOfferGO.activeSelf, w.ChestOffer.gameObject.activeSelf, w.ChestOffer.ChestImage.sprite.name, w.TimeText.text));
        // Only the selected tab's background is on.
        Assert.Equal(new[] { false, false, true }, w.OfferButtons.Select(b => b.Bg.activeSelf));
        Tab(1);
        // The card tab shows three Wizzard cards and the card timer's 100 s as "1m 40s".
        Assert.Equal((false, true, CardID.Wizzard, "x3", "1m 40s"), (w.ChestOffer.gameObject.activeSelf, w.CardOffer.gameObject.activeSelf,
            w.CardOffer.Card.LinkedCardID, w.CardOffer.AmountText.text, w.TimeText.text));
    }

    [Fact]
    public void NoContextExpiresTimerBuildsNothingAndCloses()
    {
        Open(Pack());
        Host.Click(w.CloseButton);
        // Opening with no context expires the special offer timer and builds no tabs, while the
        // close button still works.
        Open(null);
        Assert.Equal(TimerController.TimerState.Expired, OfferManager.SpecialOfferTimerRef.State);
        Assert.Null(d.RootGameObject.GetComponentInChildren<OffersTabButton>());
        Host.Click(w.CloseButton);
        Assert.Equal(S.Closed, d.State);
    }

    [Fact]
    public void PooledWindowKeepsNoDestroyedTabsAfterNoContext()
    {
        // A stored window is reused, and the earlier open's tabs must not remain in OfferButtons.
        wm.WindowPrefabLinks[0].Preload = WindowPreloadSetting.LoadAndStore;
        Open(Pack());
        Host.Click(w.CloseButton);
        Open(null);
        Assert.Empty(w.OfferButtons);
    }

    [Fact]
    public void SecondServerOfferExpiringFirstDropsItsTab()
    {
        timers.StartTimer("a", 20);
        timers.StartTimer("b", 10);
        Open(Wrap(Pack(), ("a", Kind.Card), ("b", Kind.Chest)));
        // Offer b (10 s) expires first: at 11 s only its chest tab goes and the bundle stays
        // shown; by 21 s offer a is gone too, leaving only the pack tab.
        Run(11);
        Assert.Equal(new[] { O.CoinsDiamonds, O.Cards }, w.OfferButtons.Select(b => b.Type));
        Assert.True(w.SpecialOfferGO.activeSelf);
        Run(10);
        Assert.Equal(O.CoinsDiamonds, Assert.Single(w.OfferButtons).Type);
    }

    [Fact]
    public void BundleExpiryShowsServerTab_LastExpiryCloses()
    {
        timers.StartTimer("p", 5);
        timers.StartTimer("a", 60);
        // The pack's timer is pointed at "p" (5 s) so the bundle expires before the chest offer.
        OfferManager.SpecialOfferTimerRef.TimerID = "p";
        Host.Step();
        Open(Wrap(Pack(), ("a", Kind.Chest)));
        Run(6);
        // After bundle expiry the chest tab is the only one, selected and shown, and one event
        // with screen Undefined is recorded.
        Assert.Equal((O.Chest, true, true), (Assert.Single(w.OfferButtons).Type, w.OfferButtons[0].Bg.activeSelf, w.ChestOffer.gameObject.activeSelf));
        Assert.Equal("SpecialOffer Undefined", Assert.Single(events));
        Tab(0);
        // 60 s minus the 6 s already run shows "54s".
        Assert.Equal("54s", w.TimeText.text);
        // By 61 s the last offer expires and the window closes, adding a second event.
        Run(55);
        Assert.Equal((S.Closed, 2), (d.State, events.Count));
    }

    [Fact]
    public void CloseSendsEventAndDetachesTimers()
    {
        timers.StartTimer("a", 5);
        Open(Wrap(Pack(), ("a", Kind.Card)));
        Host.Click(w.CloseButton);
        // Closing records one event; timers expiring afterwards add none.
        Assert.Equal((S.Closed, "SpecialOffer Undefined"), (d.State, Assert.Single(events)));
        Run(6);
        Assert.Single(events);
    }

    [Fact]
    public void UnpaidPurchaseStaysOpen_ExpiryActs()
    {
        timers.StartTimer("a", 5);
        Open(Wrap(Pack(), ("a", Kind.Card)));
        Host.Step();
        // The purchase is not paid, so the window stays open; the card offer's expiry still
        // removes its tab, leaving the pack's.
        Host.Click(w.PurchaseButton);
        Run(6);
        Assert.Equal((S.Opened, 1), (d.State, w.OfferButtons.Count));
        Assert.Single(events);
    }

    [Fact]
    public void PaidPurchaseReturnsToScreenAndCloses()
    {
        Open(Pack());
        Host.Step();
        // A paid purchase records an event with the pack's Album screen, switches to Album and
        // closes the window.
        PurchasingStandIn.PayNextPurchaseForTest();
        Host.Click(w.PurchaseButton);
        Host.Step();
        Assert.Equal(("SpecialOffer Album", "Album", S.Closed), (Assert.Single(events), Game.ScreenMgr.CurrentScreenID, d.State));
    }

    [Fact]
    public void OpenedSavesAppOpenCountAndLogsScreen()
    {
        GlobalData.ApplicationData.AppOpenCount = 4;
        Open(Pack());
        // Reloading saved data shows the open count 4 stored as SpecialOfferLastShown; opening
        // also logs a screen_view.
        GlobalData.Load();
        Assert.Equal(4, GlobalData.ApplicationData.SpecialOfferLastShown);
        Assert.Equal("screen_view screen_name=SpecialOfferWindow screen_class=Menu", FirebaseAnalytics.Logged.Last());
    }
}
