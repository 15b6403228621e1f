/*
 * Takes a ChestRewardsDisplay through two chest openings in one window, then clears and closes it,
 * and times a ChestSlotAnimation. The display is found inside the opened chest window and kept in
 * a static field together with shown, which holds the last reward seen in the preview container.
 * Each Tap clicks the chest button and hands over to Report, which steps one frame and puts a
 * newly shown reward's Animator into "Reveal" or "Finished", because no one else drives those
 * animators here. WatchSummary steps frames for a given time and prints the summary container
 * whenever its count of shown entries changes. BuildChestWindow builds the window prefab and its
 * four reward prefabs before the window manager opens it.
 */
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
using I2.Loc;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene chest: ChestRewardsDisplay opens a chest tap by tap and summarizes the rewards; ChestSlotAnimation.</summary>
public static class ChestScene
{
    /// <summary>
    /// Set once the window is open; Tap, Report, Counter and the round code all read it.
    /// </summary>
    static ChestRewardsDisplay display;
    /// <summary>
    /// The preview reward that was active at the last Report; comparing against it makes each new
    /// reward's Animator get set only once.
    /// </summary>
    static GameObject shown;

    public static void Run()
    {
        // The account owns Wizzard (level 2, 3 copies); saved data: 5 matches played, tutorials done.
        Host.DeviceId = "mara-phone";
        PlayFabStandIn.AddPlayer("A1", "Mara", customId: "mara-phone").UserData["Cards"] = "{\"Wizzard\":{\"Level\":2,\"NumOfCardsOwned\":3}}";
        GlobalData.Load();
        // Set after GlobalData.Load, so the loaded saved data does not overwrite them.
        GlobalData.StatsData.MatchesPlayedTotal = 5;
        GlobalData.HintsData.SoftCheckAllTutorialsPlayed = true;
        var game = new GameObject("Game", typeof(PlayfabManager));
        // Only the two card ids are given; these two presets cover the cards named in the rewards.
        game.AddComponent<LeveledCardPresets>().Cards = new List<CardDefinition> { new CardDefinition { CardID = CardID.Wizzard }, new CardDefinition { CardID = CardID.Genie } };
        SoundModel sounds = game.AddComponent<SoundModel>();
        (sounds.ChestOpened, sounds.RandomCardFlip) = (new AudioClip { name = "chest-open" }, new AudioClip { name = "card-flip" });
        // The manager gets its frames before the window prefab is registered and the window
        // manager is made.
        Host.Steps(2);
        Host.RegisterPrefab("Windows/ChestWindow", BuildChestWindow());
        var wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.TestWnd, PathToPrefab = "ChestWindow", Preload = WindowPreloadSetting.LoadAndDestroy });
        Host.Step();
        // The window is opened with null, and one frame is stepped before the display is looked up
        // inside it.
        WindowDetail window = wm.OpenWindow(WindowID.TestWnd, null);
        Host.Step();
        display = window.RootGameObject.GetComponentInChildren<ChestRewardsDisplay>();
        // Prints Time.time, so the output shows when the signal fires relative to the summary
        // printouts.
        display.OnAnimationDoneSignal.AddListener(() => Console.WriteLine($"  t={Time.time:0.00} OnAnimationDoneSignal"));

        var wooden = ScriptableObject.CreateInstance<Chest>();
        (wooden.ChestID, wooden.ChestOpenedIcon, wooden.ChestClosedIcon) = (ChestID.Wooden, Host.RegisterSprite("Chests/wooden-open"), Host.RegisterSprite("Chests/wooden-closed"));
        display.SetChest(wooden);
        // SetRewards takes the currency, card and perk rewards plus a last number, and returns how
        // many rewards a player reveals tap by tap.
        int count = display.SetRewards(new List<CurrencyAmount> { new CurrencyAmount(CurrencyID.Coins, 120) },
            new List<CardAmount> { new CardAmount(CardID.Wizzard, 3), new CardAmount(CardID.Genie, 2) },
            new List<PerkCardAmount> { new PerkCardAmount(PerkID.Heal, 2) }, 50);
        display.ChestInteractable = true; // the chest window's part once the rewards are set
        Console.WriteLine($"round 1, Wooden chest (sprites {display.ChestOpenedImage.sprite.name}/{display.ChestClosedImage.sprite.name}): SetRewards -> {count} to reveal, counter {Counter()}");
        Console.WriteLine("  displays: " + List(display.RewardPreviewContainerTransform));
        Console.WriteLine("  perk and coin videos allowed (5 matches, tutorials done, Wooden), but no ad is ready: no [video] button, gift left out");

        // The second tap comes before OnOpenAnimationEnd is called by hand, so it lands while the
        // chest is still opening.
        Tap("tap 1 (opens the chest)");
        Tap("tap 2 while the chest opens (ignored)");
        display.ChestAnimationControll.OnOpenAnimationEnd();
        // revealEnds is false here, so the first reward stays in "Reveal" and the next tap lands
        // during its reveal.
        Report("open animation ends (OnChestOpened)", false);
        Tap("tap during the reveal animation");
        Console.WriteLine($"  reveal speed {shown.GetComponent<Animator>().speed}; the reveal animation ends");
        // The Animator is moved to "Finished" by hand, which stands for the reveal animation
        // ending.
        shown.GetComponent<Animator>().SetState("Finished");
        // Taps go on until the counter object is hidden; each pass prints one line.
        while (display.CounterGameObject.activeSelf)
            Tap("tap");
        Tap("tap after the last reveal (summary)");
        WatchSummary(2f);
        // Click's result shows whether the chest button still takes a tap after the summary.
        Console.WriteLine($"  chest empty {display.ChestAnimator.GetBool("empty")}; a tap now clicks: {Host.Click(display.ChestButton)}");

        var bronze = ScriptableObject.CreateInstance<Chest>();
        bronze.ChestID = ChestID.Bronze;
        display.SetChest(bronze);
        // Round 2 passes null for the perks and leaves out the last number; the Bronze chest gets
        // no sprites.
        count = display.SetRewards(new List<CurrencyAmount> { new CurrencyAmount(CurrencyID.Diamonds, 5) }, new List<CardAmount> { new CardAmount(CardID.Genie, 1) }, null);
        display.ChestInteractable = true;
        Console.WriteLine($"round 2 on the same display, Bronze chest: SetRewards -> {count} to reveal, counter {Counter()}");
        Console.WriteLine("  displays: " + List(display.RewardPreviewContainerTransform));
        Tap("tap 1 (opens the chest)");
        display.ChestAnimationControll.OnOpenAnimationEnd();
        Report("open animation ends", true);
        Tap("tap");
        Tap("tap (summary)");
        WatchSummary(1f);

        Console.WriteLine("sounds played: " + string.Join(" ", SoundManager.Played.Select(c => c.name)));
        // The reward objects are collected before ClearRewards, so afterwards they can be checked
        // for destruction.
        var rewards = display.RewardPreviewContainerTransform.Cast<Transform>().Concat(display.RewardContainerTransform.Cast<Transform>()).ToList();
        display.ClearRewards();
        // Unity's Destroy takes effect at the end of the frame, so one step passes before the
        // containers are listed.
        Host.Step();
        Console.WriteLine($"ClearRewards (a fresh round): preview [{List(display.RewardPreviewContainerTransform)}], summary [{List(display.RewardContainerTransform)}]");
        wm.CloseWindow(window);
        Host.Step();
        // Unity's bool conversion is false for destroyed objects, so Count(t => t) counts only the
        // reward objects that survived.
        Console.WriteLine($"window closed (OnHideView, then OnDestroy -> DeleteRewards): {rewards.Count(t => t)} of {rewards.Count} reward objects left");

        // The Image comes from the constructor, and ChestIcon points at it.
        var slot = new GameObject("ChestSlot", typeof(Image)).AddComponent<ChestSlotAnimation>();
        slot.ChestIcon = slot.GetComponent<Image>();
        slot.Animate(wooden.ChestClosedIcon);
        slot.Animate(null);
        Console.Write($"chest slot (AnimLen {slot.AnimLen}): Animate(icon), Animate(null): icon {slot.ChestIcon.sprite.name}, active {slot.gameObject.activeSelf}");
        // 0.1 s before AnimLen and then 0.1 s after it, both counted from the Animate calls, to
        // show when the slot's active state changes.
        Host.RunFor(slot.AnimLen - 0.1f);
        Console.Write($"; {slot.AnimLen - 0.1f:0.0} s later active {slot.gameObject.activeSelf}");
        Host.RunFor(0.2f);
        Console.WriteLine($"; {slot.AnimLen + 0.1f:0.0} s later active {slot.gameObject.activeSelf}");
    }

    static void Tap(string what)
    {
        // Writes with no newline; Report then ends the line with its counter and reward state.
        Console.Write($"{what}: clicked {Host.Click(display.ChestButton)}");
        Report("", true);
    }

    // After a frame: the reveal animation of a newly shown reward starts, and runs to its Finished state when told so.
    static void Report(string what, bool revealEnds)
    {
        // The frame comes first, so the click's effects are in the containers before they are
        // read.
        Host.Step();
        // The open-chest video object sits in the same container, so it is skipped when looking
        // for the reward on show.
        GameObject now = display.RewardPreviewContainerTransform.Cast<Transform>().Select(t => t.gameObject)
            .FirstOrDefault(g => g.activeSelf && g.GetComponent<OpenChestVideoReward>() == null);
        if (now != null && now != shown)
            now.GetComponent<Animator>().SetState(revealEnds ? "Finished" : "Reveal");
        shown = now;
        // Unity's bool conversion on now gives "-" when no reward is shown.
        Console.WriteLine($"{what}: counter {Counter()}, shown {(now ? Describe(now) : "-")}, summary [{List(display.RewardContainerTransform)}]");
    }

    static void WatchSummary(float seconds)
    {
        // seen starts at -1, so the first frame always prints and later frames print only when the
        // count of shown entries changes; the loop steps until Time.time reaches the start plus
        // seconds.
        int seen = -1;
        for (float end = Time.time + seconds; Time.time < end; Host.Step())
        {
            var on = display.RewardContainerTransform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
            if (on.Count != seen)
                Console.WriteLine($"  t={Time.time:0.00} summary shows [{string.Join(", ", on.Select(t => Describe(t.gameObject)))}]");
            seen = on.Count;
        }
    }

    static string Counter() => display.CounterGameObject.activeSelf ? display.CounterText.text : "hidden";

    static string List(Transform container) => string.Join(", ", container.Cast<Transform>().Select(t => Describe(t.gameObject)));

    static string Describe(GameObject g)
    {
        // Types are tried in order card, perk, currency, gift. The gift prefab keeps its
        // CurrencyDisplay on a child, so GetComponent on the gift root misses it and the gift
        // branch is reached.
        string text = g.GetComponent<RewardedCardController>() is RewardedCardController card ? $"{card.LinkedCardID} {card.AmountText.text} (bar {card.ProgressBar.fillAmount:0.##})"
            : g.GetComponent<RewardedPerkCardController>() is RewardedPerkCardController perk ? $"{perk.NameText.Term} {perk.AmountText.text}"
            : g.GetComponent<CurrencyDisplay>() is CurrencyDisplay coins ? $"{coins.Amount.ID} {coins.Amount.Value}"
            : g.GetComponent<RewardVideoGiftCard>() is RewardVideoGiftCard gift ? $"gift {gift.CurrencyDisplay.Amount.Value}" : g.name;
        // Includes inactive children but skips a Button on g itself, so it finds a reward's child
        // video button; " [video]" is added only while that button's object is active.
        Button video = g.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.gameObject != g);
        return text + (video && video.gameObject.activeSelf ? " [video]" : "") + (g.activeSelf ? "" : " (hidden)");
    }

    // The chest window prefab (chest, its sprites, counter, preview container with the open-chest video on top, summary
    // container) and the four reward display prefabs.
    static GameObject BuildChestWindow()
    {
        GameObject root = Host.CreatePrefab("ChestWindow", null, typeof(RectTransform));
        var d = Make<ChestRewardsDisplay>("Rewards", root);
        var chest = Make<Image>("Chest", root);
        (d.ChestButton, d.ChestAnimator, d.ChestAnimationControll) = (Add<Button>(chest), Add<Animator>(chest), Add<ChestAnimationControllerScript>(chest));
        // The chest Image is the button's target graphic; the opened and closed images are its
        // children.
        d.ChestButton.targetGraphic = chest;
        (d.ChestOpenedImage, d.ChestClosedImage) = (Make<Image>("Opened", chest.gameObject), Make<Image>("Closed", chest.gameObject));
        d.CounterText = Make<TextMeshProUGUI>("Counter", root);
        d.CounterGameObject = d.CounterText.gameObject;
        (d.RewardPreviewContainerTransform, d.RewardContainerTransform) = (Make<RectTransform>("Preview", root), Make<RectTransform>("Summary", root));
        // The video reward is the preview container's first child and starts hidden; Report leaves
        // it out when looking for shown rewards.
        d.OpenChestVideoReward = Make<OpenChestVideoReward>("OpenChestVideo", d.RewardPreviewContainerTransform.gameObject);
        d.OpenChestVideoReward.VideoButton = Add<Button>(d.OpenChestVideoReward);
        d.OpenChestVideoReward.gameObject.SetActive(false);

        // The reward prefabs get a null parent, so they stay outside the window root; the display
        // reaches them only through its four prefab fields.
        var card = Reward<RewardedCardController>("CardReward");
        (card.AmountText, card.ProgressBar) = (Make<TextMeshProUGUI>("Amount", card.gameObject), Make<Image>("Bar", card.gameObject));
        var perk = Reward<RewardedPerkCardController>("PerkReward");
        (perk.NameText, perk.AmountText, perk.VideoButton) = (Add<Localize>(Make<TextMeshProUGUI>("Name", perk.gameObject)), Make<TextMeshProUGUI>("Amount", perk.gameObject), Make<Button>("Video", perk.gameObject));
        var coins = Reward<CurrencyDisplay>("CurrencyReward");
        (coins.AmountText, Add<AfterLevelVideoReward>(coins).VideoButton) = (Make<TextMeshProUGUI>("Amount", coins.gameObject), Make<Button>("Video", coins.gameObject));
        var gift = Reward<RewardVideoGiftCard>("GiftReward");
        (gift.CurrencyDisplay, gift.VideoButton) = (Make<CurrencyDisplay>("Coins", gift.gameObject), Make<Button>("Video", gift.gameObject));
        gift.CurrencyDisplay.AmountText = Make<TextMeshProUGUI>("Amount", gift.CurrencyDisplay.gameObject);
        (d.CardRewardDisplayPrefab, d.PerkCardRewardDisplayPrefab, d.CurrencyRewardDisplayPrefab, d.GiftRewardDisplayPrefab) = (card.gameObject, perk.gameObject, coins.gameObject, gift.gameObject);
        return root;
    }

    // A reward display prefab: a RectTransform with the display and the reveal Animator.
    static T Reward<T>(string name) where T : Component => Host.CreatePrefab(name, null, typeof(RectTransform), typeof(T), typeof(Animator)).GetComponent<T>();

    /// <summary>
    /// Unlike Reward, this puts the new object under parent and gives it no Animator.
    /// </summary>
    static T Make<T>(string name, GameObject parent) where T : Component => Host.CreatePrefab(name, parent.transform, typeof(RectTransform), typeof(T)).GetComponent<T>();

    static T Add<T>(Component c) where T : Component => c.gameObject.AddComponent<T>();
}
