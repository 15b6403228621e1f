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
    static ChestRewardsDisplay display;
    static GameObject shown;

    public static void Run()
    {
        // The player's account (Wizzard owned at level 2 with 3 copies) and saved data (5 matches, tutorials done).
        PlayFabStandIn.LocalPlayerId = "A1";
        PlayFabStandIn.AddPlayer("A1", "Mara").UserData["Cards"] = "{\"Wizzard\":{\"Level\":2,\"NumOfCardsOwned\":3}}";
        GlobalData.Load();
        GlobalData.StatsData.MatchesPlayedTotal = 5;
        GlobalData.HintsData.SoftCheckAllTutorialsPlayed = true;
        SoundManager.Played.Clear();

        var game = new GameObject("Game");
        game.AddComponent<PlayfabManager>();
        game.AddComponent<LeveledCardPresets>().Cards = new List<CardDefinition>
        {
            new CardDefinition { CardID = CardID.Wizzard, RarityTag = PlayerRarityTag.Common },
            new CardDefinition { CardID = CardID.Genie, RarityTag = PlayerRarityTag.Rare },
        };
        SoundModel sounds = game.AddComponent<SoundModel>();
        sounds.ChestOpened = new AudioClip { name = "chest-open" };
        sounds.RandomCardFlip = new AudioClip { name = "card-flip" };
        Host.Steps(2);
        Host.RegisterPrefab("Windows/ChestWindow", BuildChestWindow());
        var wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.TestWnd, PathToPrefab = "ChestWindow", Preload = WindowPreloadSetting.LoadAndDestroy });
        Host.Step();

        WindowDetail window = wm.OpenWindow(WindowID.TestWnd, null);
        Host.Step();
        display = window.RootGameObject.GetComponentInChildren<ChestRewardsDisplay>();
        display.OnAnimationDoneSignal.AddListener(() => Console.WriteLine($"  t={Time.time:0.00} OnAnimationDoneSignal"));

        var wooden = ScriptableObject.CreateInstance<Chest>();
        wooden.ChestID = ChestID.Wooden;
        wooden.ChestOpenedIcon = Host.RegisterSprite("Chests/wooden-open");
        wooden.ChestClosedIcon = Host.RegisterSprite("Chests/wooden-closed");
        display.SetChest(wooden);
        int count = display.SetRewards(
            new List<CurrencyAmount> { new CurrencyAmount(CurrencyID.Coins, 120) },
            new List<CardAmount> { new CardAmount(CardID.Wizzard, 3), new CardAmount(CardID.Genie, 2) },
            new List<PerkCardAmount> { new PerkCardAmount(PerkID.Heal, 2) }, 50);
        display.ChestInteractable = true; // the chest window's part once the rewards are set
        Console.WriteLine($"round 1, Wooden chest (sprites {display.ChestOpenedImage.sprite.name}/{display.ChestClosedImage.sprite.name}): "
            + $"SetRewards -> {count} rewards to reveal, counter {Counter()}");
        Console.WriteLine("  displays: " + string.Join(", ", display.RewardPreviewContainerTransform.Cast<Transform>().Select(t => Describe(t.gameObject))));
        Console.WriteLine($"  no ad ready: open-chest video {(display.OpenChestVideoReward.gameObject.activeSelf ? "shown" : "hidden")}, gift (50 coins) left out of the reveal");

        Tap("tap 1 (opens the chest)");
        Tap("tap 2 while the chest opens (ignored)");
        display.ChestAnimationControll.OnOpenAnimationEnd();
        Report("open animation ends (OnChestOpened)", false);
        Tap("tap during the reveal animation (speeds it up)");
        Console.WriteLine($"  reveal speed {shown.GetComponent<Animator>().speed}; the reveal animation ends");
        shown.GetComponent<Animator>().SetState("Finished");
        while (display.CounterGameObject.activeSelf)
            Tap("tap");
        Tap("tap after the last reveal (summary)");
        WatchSummary(1.5f);
        Console.WriteLine($"  chest empty {display.ChestAnimator.GetBool("empty")}; tap now clicks: {Host.Click(display.ChestButton)}");

        var bronze = ScriptableObject.CreateInstance<Chest>();
        bronze.ChestID = ChestID.Bronze;
        display.SetChest(bronze);
        count = display.SetRewards(new List<CurrencyAmount> { new CurrencyAmount(CurrencyID.Diamonds, 5) },
            new List<CardAmount> { new CardAmount(CardID.Genie, 1) }, null);
        display.ChestInteractable = true;
        Console.WriteLine($"round 2 on the same display, Bronze chest: SetRewards -> {count} rewards, counter {Counter()}");
        Console.WriteLine("  displays: " + string.Join(", ", display.RewardPreviewContainerTransform.Cast<Transform>().Select(t => Describe(t.gameObject))));
        Tap("tap 1 (opens the chest)");
        display.ChestAnimationControll.OnOpenAnimationEnd();
        Report("open animation ends", true);
        Tap("tap");
        Tap("tap (summary)");
        WatchSummary(1f);

        wm.CloseWindow(window);
        Host.Step();
        Console.WriteLine($"window closed (OnHideView); sounds played: {string.Join(" ", SoundManager.Played.Select(c => c.name))}");

        var slot = new GameObject("ChestSlot").AddComponent<ChestSlotAnimation>();
        slot.ChestIcon = new GameObject("Icon", typeof(Image)).GetComponent<Image>();
        slot.Animate(wooden.ChestClosedIcon);
        slot.Animate(null);
        Console.WriteLine($"chest slot: Animate(icon), Animate(null): icon {slot.ChestIcon.sprite.name}, active {slot.gameObject.activeSelf}");
        Host.RunFor(slot.AnimLen - 0.1f);
        Console.WriteLine($"  after {Time.time:0.00} s: active {slot.gameObject.activeSelf}");
        Host.RunFor(0.2f);
        Console.WriteLine($"  after {Time.time:0.00} s (AnimLen {slot.AnimLen}): active {slot.gameObject.activeSelf}");
    }

    // A player's tap on the chest; the reveal animation of a newly shown reward runs to its Finished state unless told otherwise.
    static void Tap(string what, bool finishReveal = true)
    {
        Console.Write($"{what}: clicked {Host.Click(display.ChestButton)}");
        Report("", finishReveal);
    }

    static void Report(string what, bool finishReveal)
    {
        Host.Step();
        GameObject now = display.RewardPreviewContainerTransform.Cast<Transform>().Select(t => t.gameObject)
            .FirstOrDefault(g => g.activeSelf && g.GetComponent<OpenChestVideoReward>() == null);
        if (now != null && now != shown)
            now.GetComponent<Animator>().SetState(finishReveal ? "Finished" : "Reveal");
        shown = now;
        Console.WriteLine($"{what}: counter {Counter()}, shown {(now ? Describe(now) : "-")}, summary [{string.Join(", ", display.RewardContainerTransform.Cast<Transform>().Select(t => Describe(t.gameObject)))}]");
    }

    static void WatchSummary(float seconds)
    {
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

    static string Describe(GameObject g)
    {
        string text = g.GetComponent<RewardedCardController>() is RewardedCardController card
            ? $"{card.NameText.text} {card.AmountText.text} (progress {card.ProgressText.text})"
            : g.GetComponent<RewardedPerkCardController>() is RewardedPerkCardController perk ? $"{perk.NameText.Term} {perk.AmountText.text}"
            : g.GetComponent<CurrencyDisplay>() is CurrencyDisplay coins ? $"{coins.Amount.ID} {coins.Amount.Value}"
            : g.GetComponent<RewardVideoGiftCard>() is RewardVideoGiftCard gift ? $"gift {gift.CurrencyDisplay.Amount.Value}" : g.name;
        Button video = g.GetComponentsInChildren<Button>(true).FirstOrDefault();
        return text + (video && video.gameObject != g && video.gameObject.activeSelf ? " [video]" : "") + (g.activeSelf ? "" : " (hidden)");
    }

    // The chest window prefab: the chest (Button, Animator, the open-animation event script), its sprites, the counter,
    // the preview container (with the open-chest video on top) and the summary container; the four reward display prefabs.
    static GameObject BuildChestWindow()
    {
        GameObject root = Host.CreatePrefab("ChestWindow", null, typeof(RectTransform));
        var d = Host.CreatePrefab("Rewards", root.transform, typeof(ChestRewardsDisplay)).GetComponent<ChestRewardsDisplay>();
        GameObject chest = Host.CreatePrefab("Chest", root.transform, typeof(Image), typeof(Button), typeof(Animator), typeof(ChestAnimationControllerScript));
        d.ChestButton = chest.GetComponent<Button>();
        d.ChestButton.targetGraphic = chest.GetComponent<Image>();
        d.ChestAnimator = chest.GetComponent<Animator>();
        d.ChestAnimationControll = chest.GetComponent<ChestAnimationControllerScript>();
        d.ChestOpenedImage = Host.CreatePrefab("Opened", chest.transform, typeof(Image)).GetComponent<Image>();
        d.ChestClosedImage = Host.CreatePrefab("Closed", chest.transform, typeof(Image)).GetComponent<Image>();
        d.CounterGameObject = Host.CreatePrefab("Counter", root.transform);
        d.CounterText = Text("Text", d.CounterGameObject);
        d.RewardPreviewContainerTransform = (RectTransform)Host.CreatePrefab("Preview", root.transform, typeof(RectTransform)).transform;
        d.RewardContainerTransform = (RectTransform)Host.CreatePrefab("Summary", root.transform, typeof(RectTransform)).transform;
        GameObject openVideo = Host.CreatePrefab("OpenChestVideo", d.RewardPreviewContainerTransform, typeof(Button), typeof(OpenChestVideoReward));
        d.OpenChestVideoReward = openVideo.GetComponent<OpenChestVideoReward>();
        d.OpenChestVideoReward.VideoButton = openVideo.GetComponent<Button>();
        openVideo.SetActive(false);

        GameObject card = Reward("CardReward", typeof(RewardedCardController));
        var cc = card.GetComponent<RewardedCardController>();
        cc.NameText = Text("Name", card);
        cc.AmountText = Text("Amount", card);
        cc.ProgressBar = Host.CreatePrefab("Progress", card.transform, typeof(Image)).GetComponent<Image>();
        cc.ProgressText = Text("ProgressText", card);
        d.CardRewardDisplayPrefab = card;

        GameObject perk = Reward("PerkReward", typeof(RewardedPerkCardController));
        var pc = perk.GetComponent<RewardedPerkCardController>();
        pc.NameText = Text("Name", perk).gameObject.AddComponent<Localize>();
        pc.AmountText = Text("Amount", perk);
        pc.VideoButton = VideoButton(perk);
        d.PerkCardRewardDisplayPrefab = perk;

        GameObject coins = Reward("CurrencyReward", typeof(CurrencyDisplay), typeof(AfterLevelVideoReward));
        coins.GetComponent<CurrencyDisplay>().AmountText = Text("Amount", coins);
        coins.GetComponent<AfterLevelVideoReward>().VideoButton = VideoButton(coins);
        d.CurrencyRewardDisplayPrefab = coins;

        GameObject gift = Reward("GiftReward", typeof(RewardVideoGiftCard));
        var gc = gift.GetComponent<RewardVideoGiftCard>();
        gc.CurrencyDisplay = Host.CreatePrefab("Coins", gift.transform, typeof(CurrencyDisplay)).GetComponent<CurrencyDisplay>();
        gc.CurrencyDisplay.AmountText = Text("Amount", gc.CurrencyDisplay.gameObject);
        gc.VideoButton = VideoButton(gift);
        d.GiftRewardDisplayPrefab = gift;
        return root;
    }

    static GameObject Reward(string name, params Type[] components) =>
        Host.CreatePrefab(name, null, components.Append(typeof(RectTransform)).Append(typeof(Animator)).ToArray());

    static TextMeshProUGUI Text(string name, GameObject parent) =>
        Host.CreatePrefab(name, parent.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();

    static Button VideoButton(GameObject parent) => Host.CreatePrefab("Video", parent.transform, typeof(Button)).GetComponent<Button>();
}
