/*
 * Runs a scripted session in the trade window and prints what each step shows. Run gives a server
 * account currencies and card counts, then builds the game object, the card presets and a trade
 * window prefab put together part by part in BuildTradeWindow, and links both window prefabs in a
 * WindowManager. Each user action goes through Click, which steps one frame and then prints the
 * strip animator triggers and the State line. Open, Rolled and Claim wrap frame steps with a View
 * dump. The static fields hold the manager and the last opened trade window, so every helper reads
 * whatever Open set last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Core.Dough.View;
using Assets.Scripts.Data.Cards;
using Assets.Scripts.Graphic;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Utils.I2Utils;
using Assets.Scripts.WindowsV2;
using Assets.Scripts.WindowsV2.ShopWindow;
using DorlaVia.Server.Playfab;
using Firebase.Analytics;
using I2.Loc;
using Newtonsoft.Json;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene trade: the trade window (TradeWindowController) for a rare short of copies, an epic with nothing to win and
/// two commons: trade, retry, claim, trade x10, a refused trade, the shop when coins or diamonds run short.</summary>
public static class TradeScene
{
    /// <summary>
    /// Set once in Run before any window is opened; Open, Shop and the visibility check all go
    /// through it.
    /// </summary>
    static WindowManager wm;
    /// <summary>
    /// The controller of the trade window from the latest Open, so Click, View, Rolled and Claim
    /// must only run after an Open.
    /// </summary>
    static TradeWindowController w;
    /// <summary>
    /// Kept so State can print the server account's diamond balance next to the client's Currency
    /// value.
    /// </summary>
    static PlayerAccount account;

    public static void Run()
    {
        // The server: 1150 coins, 30 diamonds; Wizzard x25 and Goblin x110 (common), Genie x3 (rare), Cyclop x1 (the only epic).
        Host.DeviceId = "nika-phone";
        account = PlayFabStandIn.AddPlayer("T1", "Nika", customId: "nika-phone");
        account.VirtualCurrency["CO"] = 1150;
        account.VirtualCurrency["DI"] = 30;
        account.UserData["Cards"] = "{\"Wizzard\":{\"Level\":2,\"NumOfCardsOwned\":25},\"Goblin\":{\"NumOfCardsOwned\":110},"
            + "\"Genie\":{\"NumOfCardsOwned\":3},\"Cyclop\":{\"NumOfCardsOwned\":1}}";

        // Game, PlayfabManager and Currency share one object; State reads the balances through
        // Currency.Instance.
        var game = new GameObject("Game", typeof(Game), typeof(PlayfabManager), typeof(Currency));
        var presets = game.AddComponent<LeveledCardPresets>();
        // Splitting the id strings registers five common, three rare and one epic definition, so
        // Cyclop is the only epic preset.
        foreach (var (rarity, ids) in new[] { (PlayerRarityTag.Common, "Wizzard Goblin Peasant Zombie Skeleton"), (PlayerRarityTag.Rare, "Genie Mummy Vampire"), (PlayerRarityTag.Epic, "Cyclop") })
            foreach (string id in ids.Split(' '))
                presets.Cards.Add(new CardDefinition { CardID = Enum.Parse<CardID>(id), RarityTag = rarity });
        // Prefabs are registered under Windows/ plus the PathToPrefab used in the links below.
        Host.RegisterPrefab("Windows/TradeWindow", BuildTradeWindow());
        Host.RegisterPrefab("Windows/ShopWindow", Host.CreatePrefab("ShopWindow", null, typeof(RectTransform), typeof(ShopWindowController)));
        wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        // The trade window is linked under WindowID.TestWnd, so Open and the still-open check use
        // that id; the shop uses LoadAndDestroy instead of LoadAndStore.
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.TestWnd, PathToPrefab = "TradeWindow", Preload = WindowPreloadSetting.LoadAndStore });
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.ShopWindow, PathToPrefab = "ShopWindow", Preload = WindowPreloadSetting.LoadAndDestroy });
        // Two frames pass before the first State line, so startup work has frames in which to run.
        Host.Steps(2);
        Console.WriteLine("login: " + State());

        // Genie and Cyclop are opened and closed again without a trade; View prints the info, lock
        // and button states for each.
        Open(CardID.Genie);
        Click(w.CloseButton, "close");
        Open(CardID.Cyclop);
        Click(w.CloseButton, "close");
        Open(CardID.Wizzard);
        // The refusal flag is set only around this one trade and cleared before the next Open, so
        // the later trades reach the server.
        PlayFabStandIn.RefuseCloudScript = true;
        Click(w.TradeButton, "trade; the server refuses");
        // Last with a predicate throws if no error was logged, so this line also assumes the
        // refusal produced one.
        Console.WriteLine($"  window still open: {wm.GetOpenedWindow(WindowID.TestWnd) != null}; logged: {Host.Logs.Last(l => l.type == LogType.Error).message}");
        PlayFabStandIn.RefuseCloudScript = false;
        Open(CardID.Wizzard);
        Click(w.TradeButton, "trade");
        // Server prints the newest cloud script call and analytics entry, so it has to come right
        // after the click that made them.
        Server();
        Rolled();
        Click(w.RetryButton, "retry");
        Host.Step();
        // Retry gets one extra frame before the check, so the triggers, the Claim visibility and
        // the won name come from the new roll.
        Console.WriteLine($"  next frame, rolling again: strip animator triggers {string.Join(" ", w.ScrollingAnimation.TriggersSet)}, Claim {w.ClaimButton.gameObject.activeSelf}, won: {w.SelectedHeroName.text}");
        Rolled();
        Claim();
        Click(w.CloseButton, "close");

        Open(CardID.Goblin);
        Click(w.Trade10Button, "trade x10");
        Server();
        Rolled();
        // The price is read before the click, so the label shows the retry cost the window
        // offered. Shop then expects the click to have opened the shop window.
        Click(w.RetryButton, $"retry for {w.RetryPrice.Amount.Value} diamonds");
        Shop();
        Claim();
        Click(w.TradeButton, $"trade for {w.TradePrice.Amount.Value} coins");
        Shop();
    }

    static void Server()
    {
        // Last throws on an empty list, so Server only follows a click that reached the server.
        var call = PlayFabStandIn.CloudScriptCalls.Last();
        Console.WriteLine($"  server: {call.FunctionName} {JsonConvert.SerializeObject(call.FunctionParameter)}; analytics: {FirebaseAnalytics.Logged.Last()}");
    }

    static void Open(CardID id)
    {
        // The card id is the open context; the cast holds because TestWnd is linked to the prefab
        // built by BuildTradeWindow.
        w = (TradeWindowController)wm.OpenWindow(WindowID.TestWnd, null, id).WindowController;
        Host.Step();
        View($"open the trade window for {id}");
    }

    static void Click(Button button, string what)
    {
        // Host.Click's return value is printed, then one frame runs so the window handles the
        // click before the state is printed.
        Console.WriteLine($"{what}: clicked {Host.Click(button)}");
        Host.Step();
        Console.WriteLine($"  strip animator triggers so far: {string.Join(" ", w.ScrollingAnimation.TriggersSet)}; {State()}");
    }

    // The strip's animation reaches its end event.
    static void Rolled()
    {
        // Calls the receiver as the clip's end event would, then runs two frames so the window can
        // react before View.
        w.AnimationReciever.OnAnimationEvent();
        Host.Steps(2);
        View("the roll ends");
    }

    static void Claim()
    {
        // The landing card is read before the click, and the count printed afterwards is
        // CardData's cached total for that card.
        CardID won = w.SelectedScrollingCard.LinkedCardID;
        Click(w.ClaimButton, "claim");
        Console.WriteLine($"  claimed card shown: {w.ClaimedCardGO.activeSelf} ({w.ClaimedCard.NameText.text}), {won} x{CardData.GetCachedCardData(won).NumOfCardsOwned}");
        // Waits out ClaimedCardShowTime so the next View shows the window after the claimed card's
        // display time.
        Host.RunFor(w.ClaimedCardShowTime);
        View($"after {w.ClaimedCardShowTime}s");
    }

    static void Shop()
    {
        WindowDetail shop = wm.GetOpenedWindow(WindowID.ShopWindow);
        // A window node's Context is its controller, so this is true only if the trade window has
        // exactly one child view and that child is the shop.
        Console.WriteLine($"  shop opened on {((ShopWindowController)shop.WindowController).ContextObj}, child of the trade window: "
            + (w.ChildCount() == 1 && w.GetChildAt(0).Context == shop.WindowController) + "; close it");
        // Closes through the controller, which looks up its own detail and closes it with no
        // result; the step lets the close run.
        shop.WindowController.CloseWindow();
        Host.Step();
    }

    static void View(string title)
    {
        // A button reads as hidden, disabled or on, and a priced one adds its price text when an
        // amount is set. price && uses UnityEngine.Object's bool conversion, so a missing display
        // adds nothing.
        string Button(Button b, CurrencyDisplay price = null) => !b.gameObject.activeSelf ? "hidden" : (b.interactable ? "on" : "disabled") + (price && price.Amount != null ? " " + price.AmountText.text : "");
        // Keeps only the info panels that are active now, each paired with its cost text.
        var info = new[] { (w.CommonInfoGO, w.CommonCardCostText), (w.RareInfoGO, w.RareCardCostText), (w.EpicInfoGO, w.EpicCardCostText) }.Where(i => i.Item1.activeSelf);
        Console.WriteLine($"{title}:\n  {w.OriginalCardController.NameText.text} {w.CardCountText.text}, info {string.Join("", info.Select(i => i.Item1.name + " " + i.Item2.text))}"
            + (w.Locked.activeSelf ? $", Locked: {w.LockedDesc.GetComponent<TMP_Text>().text}" : "")
            + $"; Trade {Button(w.TradeButton, w.TradePrice)}, x10 {Button(w.Trade10Button, w.Trade10Price)}, Close {Button(w.CloseButton)}, Claim {Button(w.ClaimButton)}, Retry {Button(w.RetryButton, w.RetryPrice)}");
        Console.WriteLine($"  strip {string.Join(" ", w.ScrollingCards.Select(c => c.LinkedCardID))} -> lands on {w.SelectedScrollingCard.LinkedCardID}; won: {w.SelectedHeroName.text}");
    }

    /// <summary>
    /// Lists owned cards in CardID enum order from CardData's cache, and diamonds both as the
    /// client holds them and as the server account holds them.
    /// </summary>
    static string State() => $"coins {Currency.Instance.Coins}, diamonds {Currency.Instance.Diamonds} (server {account.VirtualCurrency["DI"]}); cards "
        + string.Join(", ", Enum.GetValues<CardID>().Select(CardData.GetCachedCardData).Where(d => d.Owned).Select(d => $"{d.ID} x{d.NumOfCardsOwned}"));

    static GameObject BuildTradeWindow()
    {
        // The root holds the controller; every part below is created under it and assigned to a
        // controller field by hand.
        GameObject root = Host.CreatePrefab("TradeWindow", null, typeof(RectTransform), typeof(TradeWindowController));
        var c = root.GetComponent<TradeWindowController>();
        c.CloseButton = Part<Button>("Close", c);
        (c.TradeButton, c.TradePrice) = Priced("Trade", c);
        (c.Trade10Button, c.Trade10Price) = Priced("Trade10", c);
        (c.RetryButton, c.RetryPrice) = Priced("Retry", c);
        c.ClaimButton = Part<Button>("Claim", c);
        // Each loading object is a child of its own button, so both can be named Loading.
        c.LoadingTradeButtonGO = Part<RectTransform>("Loading", c.TradeButton).gameObject;
        c.LoadingTrade10ButtonGO = Part<RectTransform>("Loading", c.Trade10Button).gameObject;
        c.OriginalCardController = Card("OriginalCard", c);
        c.CardCountText = Part<TextMeshProUGUI>("CardCount", c);
        // The strip: ten scrolling slots and the landing slot under an Animator whose animation ends with an event.
        c.ScrollingAnimation = Part<Animator>("Cards", c);
        c.Cards = c.ScrollingAnimation.gameObject;
        // The receiver sits on the animator's own object; Rolled calls it directly instead of a
        // clip event.
        c.AnimationReciever = c.Cards.AddComponent<AnimationEventReciever>();
        // Ten slots, Slot0 to Slot9, in order; View prints the strip in this order, and the
        // landing slot is kept apart from them.
        c.ScrollingCards = Enumerable.Range(0, 10).Select(i => Card("Slot" + i, c.Cards.transform)).ToList();
        c.SelectedScrollingCard = Card("LandingSlot", c.Cards.transform);
        c.CardBacks = Part<RectTransform>("CardBacks", c).gameObject;
        c.CardBackImages = new[] { Part<Image>("Back", c.CardBacks.transform) };
        c.FakeCardBacks = Part<RectTransform>("FakeCardBacks", c).gameObject;
        c.ParticlesGO = Part<RectTransform>("Particles", c).gameObject;
        c.SelectedHeroName = Part<TextMeshProUGUI>("SelectedHeroName", c);
        c.Locked = Part<RectTransform>("Locked", c).gameObject;
        // LockedDesc gets both a TextMeshProUGUI and a Localize, and View reads the text component
        // when Locked is active.
        c.LockedDesc = Host.CreatePrefab("Desc", c.Locked.transform, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<Localize>();
        c.NotEnoughCardsTerm = new I2TermSelector { Term = "Trade/NotEnoughCards" };
        c.NoAvailableCardsTerm = new I2TermSelector { Term = "Trade/NoAvailableCards" };
        c.ClaimedCardGO = Part<RectTransform>("ClaimedCard", c).gameObject;
        c.ClaimedCard = Card("Card", c.ClaimedCardGO.transform);
        (c.CommonInfoGO, c.CommonCardCostText) = Info("CommonInfo", c);
        (c.RareInfoGO, c.RareCardCostText) = Info("RareInfo", c);
        (c.EpicInfoGO, c.EpicCardCostText) = Info("EpicInfo", c);
        return root;
    }

    /// <summary>
    /// Creates a child named name under parent with component T and returns that component; every
    /// part of the prefab is made this way.
    /// </summary>
    static T Part<T>(string name, Component parent) where T : Component => Host.CreatePrefab(name, parent.transform, typeof(T)).GetComponent<T>();

    /// <summary>
    /// Only NameText is filled in, and that is the only card field View and Claim read.
    /// </summary>
    static HeroCardController Card(string name, Component parent)
    {
        var card = Part<HeroCardController>(name, parent);
        card.NameText = Part<TextMeshProUGUI>("Name", card);
        return card;
    }

    static (Button, CurrencyDisplay) Priced(string name, Component parent)
    {
        var button = Part<Button>(name, parent);
        // The price display sits under its button and gets a TextMeshProUGUI on the same object as
        // AmountText, which View prints.
        var price = Part<CurrencyDisplay>("Price", button);
        price.AmountText = price.gameObject.AddComponent<TextMeshProUGUI>();
        return (button, price);
    }

    static (GameObject, TextMeshProUGUI) Info(string name, Component parent)
    {
        // Builds the panel and a Cost text under it. The text's parent is returned as the panel,
        // so View checks the panel's activeSelf and prints the text.
        var text = Part<TextMeshProUGUI>("Cost", Part<RectTransform>(name, parent));
        return (text.transform.parent.gameObject, text);
    }
}
