/*
 * Drives SpecialOfferWindowController through several openings of the special offer window. Run
 * builds the managers and registers the window prefab that BuildWindow makes. It then opens the
 * window three times: with a reward pack alone, with an OfferWrapper that adds server card and
 * chest offers, and with no context. After clicks and elapsed time it prints the tabs, the shown
 * panel, the countdown and the timer state. The static fields hold the window manager and the
 * current window and controller; Open sets them, so ClickTab, Tabs and Shown must come after an
 * Open.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
using Assets.Scripts.Objects.LeveledCards;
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
using UnityEngine.UI;
using OfferKind = Assets.Scripts.Playfab.ServerSpecialOfferManager.ServerSpecialOffer.ServerSpecialOfferType;

/// <summary>Scene special-offer: the offer window's tabs, countdowns, expiry, close, purchase and opened bookkeeping.</summary>
public static class SpecialOfferScene
{
    /// <summary>
    /// This is set once in Run, while window and w are replaced on each Open.
    /// </summary>
    static WindowManager wm;
    static WindowDetail window;
    static SpecialOfferWindowController w;

    public static void Run()
    {
        // Saved data: the 7th app start. The managers; the reward timer beside OfferManager.
        GlobalData.Load();
        GlobalData.ApplicationData.AppOpenCount = 7;
        // Game, PlayfabManager and ServerSpecialOfferTimers share one object, which also gets the
        // timers, card presets and currency bundles below.
        var game = new GameObject("Game", typeof(Game), typeof(PlayfabManager), typeof(ServerSpecialOfferTimers));
        TimerManagerCore timers = game.AddComponent<TimerManager>().tm;
        // A Wizzard card definition is present because the tailored card offer later names that
        // card.
        game.AddComponent<LeveledCardPresets>().Cards.Add(new CardDefinition { CardID = CardID.Wizzard });
        // The local bundle's amounts (they win over the pack's).
        game.AddComponent<Currency>().Bundles.Add(new BundleInfo { ID = "offer.coins_diamonds", ContentCurrencies =
            { new CurrencyAmount(CurrencyID.Coins, 5000), new CurrencyAmount(CurrencyID.Diamonds, 150) } });
        new GameObject("Offers", typeof(TimerController), typeof(OfferManager));
        wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        // The prefab is registered under Windows/ plus the link's PathToPrefab, the same pairing
        // the matchmaking scene uses.
        Host.RegisterPrefab("Windows/SpecialOffer", BuildWindow());
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.SpecialOfferWindow, PathToPrefab = "SpecialOffer", Preload = WindowPreloadSetting.LoadAndDestroy });
        // Every game event signal is printed with its id, its enabled flag and its screen.
        Game.Instance.OnGameEventSignal.AddListener((id, enabled, screen) => Console.WriteLine($"    game event {id} enabled={enabled} screen={screen}"));
        Host.Steps(2);

        // The pack runs for 24 hours at 40 percent off and returns to the menu after purchase.
        var pack = new RewardPack
        {
            ID = "offer.coins_diamonds", Type = RewardPack.RewardPackType.SpecialOffer, PercentDiscount = 40, HourDuration = 24,
            AfterPurchaseReturn = ScreenID.Menu,
            Rewards = new[] { new Reward { CurrencyAmount = new CurrencyAmount(CurrencyID.Coins, 4000) }, new Reward { CurrencyAmount = new CurrencyAmount(CurrencyID.Diamonds, 100) } },
        };
        Console.WriteLine("open with the pack (server: 4000 coins + 100 diamonds; local bundle: 5000 + 150)");
        Open(pack);
        Console.WriteLine($"  reward timer {OfferManager.SpecialOfferTimerRef.State}; IAP product {w.IAPPurchaseButton.ProductID} enabled {w.IAPPurchaseButton.enabled}, "
            + $"purchase interactable {w.PurchaseButton.interactable}");
        // The shown count of 7 matches the AppOpenCount set above, and the saved file is checked
        // for the same value.
        Console.WriteLine($"  opened: SpecialOfferLastShown {GlobalData.ApplicationData.SpecialOfferLastShown} (saved: "
            + $"{File.ReadAllText(GlobalData.ApplicationDS.FilePath).Contains("\"SpecialOfferLastShown\": 7")}); analytics {FirebaseAnalytics.Logged.Last()}");
        // The first countdown text is read one frame after opening, then read again after 65
        // seconds to show the change.
        Host.Step();
        string first = w.TimeText.text;
        Host.RunFor(65f, 0.5f);
        Console.WriteLine($"  countdown one frame later {first}, after 65 s {w.TimeText.text}");
        Console.WriteLine("click close");
        Host.Click(w.CloseButton);
        Console.WriteLine($"  window {window.State}; reward timer {OfferManager.SpecialOfferTimerRef.State}");
        // A step lets the close complete before the window is reopened.
        Host.Step();

        // The server sent two offers, each with its running timer.
        timers.StartTimer("card-offer-1", 150);
        timers.StartTimer("chest-offer-2", 60);
        Console.WriteLine("reopen with a wrapper: the pack, a tailored card offer (150 s) and a chest offer (60 s)");
        Open(new OfferWrapper(pack, new List<ServerSpecialOffer>
        {
            new ServerSpecialOffer { ID = "card-offer-1", Type = OfferKind.TailoredCard, CardContent = CardID.Wizzard, CardAmount = 12 },
            new ServerSpecialOffer { ID = "chest-offer-2", Type = OfferKind.Chest, ChestContent = ChestID.Gold },
        }));
        Host.Step();
        Console.WriteLine($"  countdown {w.TimeText.text} (the pack's timer kept running)");
        // Tabs 2, 1 and 2 are clicked in turn, and each click prints the tab row, the shown panel
        // and the countdown.
        ClickTab(2);
        ClickTab(1);
        ClickTab(2);
        Console.WriteLine("let the chest offer expire (61 s)");
        // Running for 61 s outlasts the chest offer's 60 s timer.
        Host.RunFor(61f, 0.5f);
        Console.WriteLine($"  tabs {Tabs()}; shows {Shown()}; countdown {w.TimeText.text}");

        Console.WriteLine("click purchase (buys through the store, which answers unpaid)");
        Host.Click(w.PurchaseButton);
        Host.Step();
        // The window state is printed a frame after the unpaid purchase.
        Console.WriteLine($"  window {window.State}");
        Console.WriteLine("the card offer's timer ends after the unpaid purchase: its tab goes");
        // The card offer's timer started at 150 s, and the 61 s and 90 s runs add up to more than
        // that.
        Host.RunFor(90f, 0.5f);
        // The card offer's timer is read as the last TimerController on the server offer timers
        // object.
        Console.WriteLine($"  card offer timer {PSLTimerManager.ServerSpecialOfferTimersRef.gameObject.GetComponents<TimerController>().Last().State}; tabs {Tabs()}");
        Console.WriteLine("click close");
        Host.Click(w.CloseButton);
        Host.Step();

        Console.WriteLine("open with no context while the reward timer runs");
        // The pack's 24-hour reward timer is still running from the first open.
        Open(null);
        Console.WriteLine($"  reward timer {OfferManager.SpecialOfferTimerRef.State}; tabs under the root {w.OfferButtonsRoot.childCount}");
        Console.WriteLine("click close");
        Host.Click(w.CloseButton);
        Console.WriteLine($"  window {window.State}");
    }

    static void Open(object context)
    {
        // The context passed in is a RewardPack, an OfferWrapper or null, and the controller is
        // cast from the opened window.
        window = wm.OpenWindow(WindowID.SpecialOfferWindow, null, context);
        w = (SpecialOfferWindowController)window.WindowController;
        Console.WriteLine($"  window {window.State}; tabs {Tabs()}; shows {Shown()}");
    }

    static void ClickTab(int index)
    {
        // One step after the click lets the tab switch take effect before printing.
        Host.Click(w.OfferButtons[index].Button);
        Host.Step();
        Console.WriteLine($"click tab {index}: tabs {Tabs()}; shows {Shown()}; countdown {w.TimeText.text}");
    }

    /// <summary>
    /// Each tab prints its type and icon sprite name, with * where its Bg is active.
    /// </summary>
    static string Tabs() => string.Join(" ", w.OfferButtons.Select(b => $"[{b.Type} {b.Icon.sprite?.name}{(b.Bg.activeSelf ? " *" : "")}]"));

    /// <summary>
    /// Checks in order for no tabs, then the bundle panel, then the chest display; anything else is
    /// taken as the card offer.
    /// </summary>
    static string Shown()
    {
        if (w.OfferButtons.Count == 0)
            return "nothing";
        if (w.SpecialOfferGO.activeSelf)
            return $"bundle \"{w.Title.GetComponent<TMP_Text>().text}\" {w.PercentualDiscount.text}: {Item(w.Item1)} + {Item(w.Item2)}";
        if (w.ChestOffer.gameObject.activeSelf)
            return "chest offer " + w.ChestOffer.ChestImage.sprite.name;
        return $"card offer {w.CardOffer.Card.NameText.text} {w.CardOffer.AmountText.text}";
    }

    /// <summary>
    /// Shows an item's displayed amount and currency ID, for example "5000 Coins".
    /// </summary>
    static string Item(OfferItem item) => $"{item.Display.Amount.Value} {item.Display.Amount.ID}";

    // The window prefab: title, countdown, discount, close, purchase (+ IAP; both start off), tab row, bundle panel with
    // two items, chest and card offer displays; the tab prefab.
    static GameObject BuildWindow()
    {
        // The controller sits on the root, and every part below is a child of it except the tab
        // prefab.
        var root = Host.CreatePrefab("SpecialOffer", null, typeof(RectTransform), typeof(SpecialOfferWindowController));
        var c = root.GetComponent<SpecialOfferWindowController>();
        Transform t = root.transform;
        c.Title = Host.CreatePrefab("Title", t, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<Localize>();
        c.SpecialOfferTerm.Term = "Offers/SpecialOffer";
        c.StarterPackTerm.Term = "Offers/StarterPack";
        c.TimeText = Text("Time", t);
        c.PercentualDiscount = Text("Discount", t);
        c.CloseButton = Host.CreatePrefab("Close", t, typeof(Button)).GetComponent<Button>();
        var buy = Host.CreatePrefab("Purchase", t, typeof(Button), typeof(PurchaseButtonTMP));
        c.PurchaseButton = buy.GetComponent<Button>();
        c.IAPPurchaseButton = buy.GetComponent<PurchaseButtonTMP>();
        // A chained assignment switches both off.
        c.PurchaseButton.interactable = c.IAPPurchaseButton.enabled = false;
        c.OfferButtonsRoot = Host.CreatePrefab("Tabs", t).transform;
        c.SpecialOfferGO = Host.CreatePrefab("Bundle", t);
        c.Item1 = Item("Item1", c.SpecialOfferGO.transform);
        c.Item2 = Item("Item2", c.SpecialOfferGO.transform);
        // One gold chest asset serves both the chest display and the tab prefab, so both use the
        // same closed icon sprite.
        var gold = ScriptableObject.CreateInstance<Chest>();
        gold.ChestID = ChestID.Gold;
        gold.ChestClosedIcon = Host.RegisterSprite("Chests/gold-closed");
        c.ChestOffer = Host.CreatePrefab("ChestOffer", t, typeof(Image), typeof(ChestOfferDisplay)).GetComponent<ChestOfferDisplay>();
        c.ChestOffer.ChestImage = c.ChestOffer.GetComponent<Image>();
        c.ChestOffer.Chests.Add(gold);
        c.CardOffer = Host.CreatePrefab("CardOffer", t, typeof(HeroCardController), typeof(CardOfferDisplay)).GetComponent<CardOfferDisplay>();
        c.CardOffer.Card = c.CardOffer.GetComponent<HeroCardController>();
        c.CardOffer.Card.NameText = Text("Name", c.CardOffer.transform);
        c.CardOffer.AmountText = Text("Amount", c.CardOffer.transform);

        // The tab prefab has no parent and is stored as OfferButtonPrefab for the controller's tab
        // row.
        var tab = Host.CreatePrefab("Tab", null, typeof(Button), typeof(Image), typeof(OffersTabButton)).GetComponent<OffersTabButton>();
        tab.Button = tab.GetComponent<Button>();
        tab.Icon = tab.GetComponent<Image>();
        tab.Bg = Host.CreatePrefab("Bg", tab.transform);
        tab.CoinsDiamondsIcon = Host.RegisterSprite("Offers/coins-diamonds");
        tab.CardsIcon = Host.RegisterSprite("Offers/cards");
        tab.Chests.Add(gold);
        c.OfferButtonPrefab = tab;
        return root;
    }

    /// <summary>
    /// Creates a named child with a TextMeshProUGUI and returns that component.
    /// </summary>
    static TextMeshProUGUI Text(string name, Transform parent) => Host.CreatePrefab(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();

    static OfferItem Item(string name, Transform parent)
    {
        // The item's CurrencyDisplay writes into the text component on the same object.
        var item = Host.CreatePrefab(name, parent, typeof(TextMeshProUGUI), typeof(CurrencyDisplay), typeof(OfferItem)).GetComponent<OfferItem>();
        item.Display = item.GetComponent<CurrencyDisplay>();
        item.Display.AmountText = item.GetComponent<TextMeshProUGUI>();
        return item;
    }
}
