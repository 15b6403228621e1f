/*
 * Drives the card-trade window end to end through the window manager. Each test opens the trade
 * window on a card the player owns and clicks its buttons. It fires the strip animation's end
 * event by hand, then checks coins, diamonds, owned copies, the cloud-script call sent for player
 * "P", and which buttons and texts show. The constructor builds the whole scene first. Open, Click
 * and Rolled then advance frames in the order the window needs, because a server reply lands on a
 * later frame and a roll's result only appears once the animation event has fired. Won reads the
 * card picked when the strip is filled, so a test can capture it before paying.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Data.Cards;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Utils.I2Utils;
using Assets.Scripts.WindowsV2;
using Assets.Scripts.WindowsV2.ShopWindow;
using DorlaVia.Server.Playfab;
using Firebase.Analytics;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TradeTests : EngineTest
{
    /// <summary>
    /// The trade window is stored after closing, so each Open after a close hands back the same
    /// controller; the lock test relies on this to check a reused window.
    /// </summary>
    readonly WindowManager wm;
    /// <summary>
    /// Set by Open and read by every helper and assert; after a close and reopen it is the same
    /// pooled instance.
    /// </summary>
    TradeWindowController w;

    // Commons Wizzard x25, Goblin x110, Peasant, Zombie; rare Genie x3, Mummy; epic Cyclop x1. 1150 coins, 30 diamonds.
    public TradeTests()
    {
        Host.DeviceId = "D";
        // The custom id matches Host.DeviceId set just above.
        PlayerAccount a = PlayFabStandIn.AddPlayer("P", "Ivo", customId: "D");
        a.VirtualCurrency["CO"] = 1150;
        a.VirtualCurrency["DI"] = 30;
        // Only four cards have saved copies, and Peasant, Zombie and Mummy start unowned. That
        // leaves Peasant and Zombie as the only commons a trade can win.
        a.UserData["Cards"] = "{\"Wizzard\":{\"NumOfCardsOwned\":25},\"Goblin\":{\"NumOfCardsOwned\":110},\"Genie\":{\"NumOfCardsOwned\":3},\"Cyclop\":{\"NumOfCardsOwned\":1}}";
        // Rarity is i / 4 + i / 6 over the seven ids in order. Indices 0 to 3 give 0 (common), 4
        // and 5 give 1 + 0 = 1 (rare), and 6 gives 1 + 1 = 2 (epic), which matches the note above.
        new GameObject("Game", typeof(Game), typeof(PlayfabManager), typeof(Currency), typeof(LeveledCardPresets)).GetComponent<LeveledCardPresets>().Cards =
            "Wizzard Goblin Peasant Zombie Genie Mummy Cyclop".Split(' ').Select((id, i) => new CardDefinition { CardID = System.Enum.Parse<CardID>(id), RarityTag = (PlayerRarityTag)(i / 4 + i / 6) }).ToList();

        // The window prefab: a child per GameObject/component field.
        GameObject root = Host.CreatePrefab("Trade", null, typeof(RectTransform), typeof(TradeWindowController));
        var c = root.GetComponent<TradeWindowController>();
        // Each public field declared on the controller gets its own child named after the field,
        // so no reference stays unset. GameObject fields get the bare child; Component fields get
        // the last component on a child built with the field's type.
        foreach (FieldInfo f in typeof(TradeWindowController).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            if (f.FieldType == typeof(GameObject))
                f.SetValue(c, Host.CreatePrefab(f.Name, root.transform));
            else if (typeof(Component).IsAssignableFrom(f.FieldType))
                f.SetValue(c, Host.CreatePrefab(f.Name, root.transform, f.FieldType).GetComponents<Component>().Last());
        // Ten strip slots; the tests read every slot's card, and the selected one as Won.
        c.ScrollingCards = Enumerable.Range(0, 10).Select(i => Host.CreatePrefab("Slot", root.transform, typeof(HeroCardController)).GetComponent<HeroCardController>()).ToList();
        c.NotEnoughCardsTerm = new I2TermSelector { Term = "NotEnough" };
        c.NoAvailableCardsTerm = new I2TermSelector { Term = "NoCards" };
        // Registered with a "Windows/" prefix while the links below name only "Trade" and "Shop";
        // the manager adds the prefix when it loads.
        Host.RegisterPrefab("Windows/Trade", root);
        Host.RegisterPrefab("Windows/Shop", Host.CreatePrefab("Shop", null, typeof(RectTransform), typeof(ShopWindowController)));
        wm = new GameObject("WM").AddComponent<WindowManager>();
        // The trade window uses the TestWnd id and is stored on close, while the shop is loaded on
        // each open and destroyed on close.
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.TestWnd, PathToPrefab = "Trade", Preload = WindowPreloadSetting.LoadAndStore });
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.ShopWindow, PathToPrefab = "Shop", Preload = WindowPreloadSetting.LoadAndDestroy });
        // Two frames let the managers start and loading finish before any test opens a window.
        Host.Steps(2);
    }

    void Open(CardID id)
    {
        // The card id is passed as the window's context and picks the card being traded away; one
        // frame then lets the window fill the strip.
        w = (TradeWindowController)wm.OpenWindow(WindowID.TestWnd, null, id).WindowController;
        Host.Step();
    }

    void Click(Button b)
    {
        // Fails the test if the click was not delivered. The two frames after it let a server
        // reply and the UI refresh land before the asserts.
        Assert.True(Host.Click(b));
        Host.Steps(2);
    }

    // The strip animation's end event, then a frame.
    void Rolled()
    {
        w.AnimationReciever.OnAnimationEvent();
        Host.Step();
    }

    CardID Won => w.SelectedScrollingCard.LinkedCardID;
    static int Copies(CardID id) => CardData.GetCachedCardData(id).NumOfCardsOwned;
    /// <summary>
    /// Reads the object's own active flag, not whether its parents are active.
    /// </summary>
    static bool On(Component c) => c.gameObject.activeSelf;
    /// <summary>
    /// Serializes the parameters of the latest cloud-script call so a test compares them as one
    /// JSON string, e.g. {"cardID":"Wizzard","amount":1}.
    /// </summary>
    static string Sent => JsonConvert.SerializeObject(PlayFabStandIn.CloudScriptCalls.Last().FunctionParameter);

    ShopWindowController.Tab? ShopTab()
    {
        var shop = wm.GetOpenedWindow(WindowID.ShopWindow);
        // Returns a tab only when the shop is open and the trade window's first child entry points
        // at it, i.e. the trade window opened it; otherwise null.
        return shop == null || w.GetChildAt(0).Context != shop.WindowController ? null : (ShopWindowController.Tab?)((ShopWindowController)shop.WindowController).ContextObj;
    }

    [Fact]
    public void OpeningRollsACardToWinAndShowsTheOffer()
    {
        // Goblin is common with 110 copies, and every slot and the win must be an unowned common.
        // The expected "110/10 10x 100 1000" reads: owned over required copies, 10 copies per
        // trade, 100 coins for one trade and ten times that for ten.
        Open(CardID.Goblin);
        Assert.Contains(Won, new[] { CardID.Peasant, CardID.Zombie });
        Assert.All(w.ScrollingCards, s => Assert.Contains(s.LinkedCardID, new[] { CardID.Peasant, CardID.Zombie }));
        Assert.Equal("110/10 10x 100 1000", $"{w.CardCountText.text} {w.CommonCardCostText.text} {w.TradePrice.Amount.Value} {w.Trade10Price.Amount.Value}");
        Assert.True(w.CommonInfoGO.activeSelf && !w.RareInfoGO.activeSelf && !w.EpicInfoGO.activeSelf && !w.Locked.activeSelf);
        Assert.True(w.TradeButton.interactable && On(w.Trade10Button) && !On(w.ClaimButton) && !On(w.RetryButton));
    }

    [Fact]
    public void TooFewCardsOrNothingToWinLockTheTradeInAReusedWindow()
    {
        // Genie has 3 copies against the 10 a trade takes, so the trade locks with NotEnough.
        Open(CardID.Genie);
        Assert.True(w.Locked.activeSelf && !w.TradeButton.interactable && !On(w.Trade10Button));
        Assert.Equal("NotEnough", w.LockedDesc.Term);
        Click(w.CloseButton);
        // Cyclop is the only epic and is owned, so there is nothing to win. Its single copy is
        // also too few, yet NoCards shows, so nothing-to-win takes precedence over too-few.
        Open(CardID.Cyclop);
        Assert.True(w.Locked.activeSelf && !w.TradeButton.interactable && !On(w.Trade10Button));
        Assert.Equal("NoCards", w.LockedDesc.Term);
        Click(w.CloseButton);
        // Wizzard with 25 copies unlocks again, so the pooled window drops the earlier lock.
        Open(CardID.Wizzard);
        Assert.True(!w.Locked.activeSelf && w.TradeButton.interactable);
    }

    [Fact]
    public void TradeTakesCoinsAndCardsThenRollsToTheWonCard()
    {
        Open(CardID.Wizzard);
        CardID won = Won;
        Click(w.TradeButton);
        // One trade sends amount 1. Once the server answers, it takes 100 coins locally (1150 to
        // 1050) and 10 copies (25 to 15).
        Assert.Equal("{\"cardID\":\"Wizzard\",\"amount\":1}", Sent);
        Assert.Equal("card_trade card_id=Wizzard level=1", FirebaseAnalytics.Logged.Single());
        Assert.Equal(1050, Currency.Instance.Coins);
        Assert.Equal("15/10", w.CardCountText.text);
        Assert.Equal(new[] { "Start" }, w.ScrollingAnimation.TriggersSet);
        // Trade, claim and close stay hidden while the strip rolls; claim and retry appear only
        // after Rolled.
        Assert.False(On(w.TradeButton) || On(w.ClaimButton) || On(w.CloseButton));
        Rolled();
        Assert.Equal(won.ToString(), w.SelectedHeroName.text);
        Assert.True(On(w.ClaimButton) && On(w.RetryButton));
        // The first retry on a trade costs 5 diamonds.
        Assert.Equal(5, w.RetryPrice.Amount.Value);
    }

    [Fact]
    public void Trade10TakesTenTradesAndClaimGivesTenCopies()
    {
        Open(CardID.Goblin);
        CardID won = Won;
        Click(w.Trade10Button);
        // Ten trades cost 1150 − 10 × 100 = 150 coins and 110 − 10 × 10 = 10 Goblin copies. The
        // retry price scales the same way, 10 × 5 = 50, and claiming gives ten copies of the won
        // card.
        Assert.Equal("{\"cardID\":\"Goblin\",\"amount\":10}", Sent);
        Assert.Equal((150L, 10), (Currency.Instance.Coins, Copies(CardID.Goblin)));
        Rolled();
        Assert.Equal(50, w.RetryPrice.Amount.Value);
        Click(w.ClaimButton);
        Assert.Equal(10, Copies(won));
    }

    [Fact]
    public void ClaimAddsTheCardShowsItThenRerollsTheStartState()
    {
        Open(CardID.Wizzard);
        CardID won = Won;
        Click(w.TradeButton);
        Rolled();
        Click(w.ClaimButton);
        Assert.Equal(1, Copies(won));
        Assert.True(w.ClaimedCardGO.activeSelf && w.ClaimedCard.LinkedCardID == won);
        // After ClaimedCardShowTime the claimed card hides and the window returns to its start
        // state with a new pick. The won card is now owned, so the pick differs and the hero name
        // resets to "...".
        Host.RunFor(w.ClaimedCardShowTime);
        Assert.False(w.ClaimedCardGO.activeSelf || On(w.ClaimButton) || On(w.RetryButton));
        Assert.True(On(w.CloseButton) && w.TradeButton.interactable);
        Assert.NotEqual(won, Won);
        Assert.Equal("...", w.SelectedHeroName.text);
    }

    [Fact]
    public void ClaimGivesTheCardOnce()
    {
        Open(CardID.Wizzard);
        CardID won = Won;
        Click(w.TradeButton);
        Rolled();
        // Two clicks with no frame between them still raise the count by one.
        Host.Click(w.ClaimButton);
        Host.Click(w.ClaimButton);
        Assert.Equal(1, Copies(won));
    }

    [Fact]
    public void ADoubleRetryPaysOnce_APaymentAfterCloseRollsNothing()
    {
        Open(CardID.Wizzard);
        Click(w.TradeButton);
        Rolled();
        // Both retries land in one frame and the window closes before any reply. Diamonds fall
        // once, 30 to 25, and the reopened pooled window shows its trade button, so the late reply
        // started no roll.
        Host.Click(w.RetryButton);
        Host.Click(w.RetryButton);
        wm.CloseWindow(WindowID.TestWnd);
        Host.Steps(2);
        Assert.Equal(25, Currency.Instance.Diamonds);
        Open(CardID.Goblin);
        Assert.True(On(w.TradeButton));
    }

    [Fact]
    public void RetrySpendsDiamondsOnTheServerAndRollsAgain()
    {
        Open(CardID.Wizzard);
        Click(w.TradeButton);
        Rolled();
        Click(w.RetryButton);
        // The retry's 5 diamonds leave both the local balance and the player's record, yet the
        // cloud-script log holds only the trade call.
        Assert.Equal((25L, 25), (Currency.Instance.Diamonds, PlayFabStandIn.Find("P").VirtualCurrency["DI"]));
        // A second Start trigger means the strip rolls again; copies stay at 15 because a retry
        // takes only diamonds.
        Assert.Equal(2, w.ScrollingAnimation.TriggersSet.Count);
        Assert.Single(PlayFabStandIn.CloudScriptCalls);
        Assert.False(On(w.ClaimButton) || On(w.TradeButton) || On(w.CloseButton));
        Rolled();
        // The second retry on the same trade costs 10, double the first.
        Assert.Equal(10, w.RetryPrice.Amount.Value);
        Assert.Equal(15, Copies(CardID.Wizzard));
    }

    [Fact]
    public void ShortfallsOpenTheShopAndLeaveASingleTradeSingle()
    {
        Open(CardID.Goblin);
        // 999 coins is one short of the 1000 for ten trades: the shop opens from the trade window
        // on Coins, and nothing reaches the server.
        Currency.Instance.SetBalance(CurrencyID.Coins, 999);
        Click(w.Trade10Button);
        Assert.Equal(ShopWindowController.Tab.Coins, ShopTab());
        Assert.Empty(PlayFabStandIn.CloudScriptCalls);
        wm.GetOpenedWindow(WindowID.ShopWindow).WindowController.CloseWindow();
        // The single trade still costs 100 coins and 10 copies after the refused ten-trade, so the
        // amount of ten did not stick.
        Click(w.TradeButton);
        Assert.Equal((899L, 100), (Currency.Instance.Coins, Copies(CardID.Goblin)));
        Rolled();
        // 4 diamonds is below the 5 a retry costs: the shop opens on Diamonds and no second Start
        // trigger is set.
        Currency.Instance.SetBalance(CurrencyID.Diamonds, 4);
        Click(w.RetryButton);
        Assert.Equal(ShopWindowController.Tab.Diamonds, ShopTab());
        Assert.Single(w.ScrollingAnimation.TriggersSet);
    }

    [Fact]
    public void AServerErrorOrAnErrorLogClosesTheWindowTakingNothing()
    {
        // A refused call, and later a reply carrying an Error log, each close the trade window.
        // Neither takes coins or copies or starts the strip.
        PlayFabStandIn.RefuseCloudScript = true;
        Open(CardID.Wizzard);
        Click(w.TradeButton);
        Assert.Null(wm.GetOpenedWindow(WindowID.TestWnd));
        PlayFabStandIn.RefuseCloudScript = false;
        PlayFabStandIn.CloudScriptResult = r => new ExecuteCloudScriptResult { Logs = new List<LogStatement> { new LogStatement { Level = "Error", Message = "no" } } };
        Open(CardID.Wizzard);
        Click(w.TradeButton);
        Assert.Null(wm.GetOpenedWindow(WindowID.TestWnd));
        Assert.Equal((1150L, 25), (Currency.Instance.Coins, Copies(CardID.Wizzard)));
        Assert.Empty(w.ScrollingAnimation.TriggersSet);
    }

    [Fact]
    public void ClaimingTheLastCardToWinShowsNothingToWinAndNoClaim()
    {
        // Giving Zombie up front leaves Peasant as the only common to win, so the outcome is
        // fixed.
        CardUtils.UnlockAndAddCards(new List<CardAmount> { new CardAmount(CardID.Zombie, 1) }, false);
        Open(CardID.Wizzard);
        Assert.Equal(CardID.Peasant, Won);
        Click(w.TradeButton);
        Rolled();
        Click(w.ClaimButton);
        // With Peasant claimed no unowned common is left. After the show time the window locks
        // with NoCards, and only close stays usable.
        Host.RunFor(w.ClaimedCardShowTime);
        Assert.Equal("NoCards", w.LockedDesc.Term);
        Assert.False(w.TradeButton.interactable || On(w.ClaimButton) || On(w.RetryButton));
        Assert.True(On(w.CloseButton));
        Assert.Equal(1, Copies(CardID.Peasant));
    }
}
