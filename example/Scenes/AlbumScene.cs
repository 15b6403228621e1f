/*
 * Drives the album screen through one scripted session from the outside. It fills the server
 * account and the saved team, builds the Game object with card presets and a window manager, then
 * builds the album screen hierarchy by hand and opens it. It then turns on change mode and clicks
 * a slot's card, whose SignalOnTeamChanged listener puts Peasant into that slot and refreshes the
 * stack. Last, it unlocks two cards, lays the groups out, hands the new cards to the scroller and
 * clicks a card and the scroller button. The static _stack and _team fields are shared with the
 * Print, Layout and Selectors helpers, so those helpers work only after Run has assigned them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
using Assets.Scripts.Core.View.Screen;
using Assets.Scripts.Data;
using Assets.Scripts.Data.Cards;
using Assets.Scripts.Graphic.LeveledCards;
using Assets.Scripts.Objects.LeveledCards;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Screens.AlbumScreen;
using DorlaVia.Server.Playfab;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using static Assets.Scripts.Objects.LeveledCards.Presets.PlayerRarityTag;

/// <summary>Scene album: the card stack's groups, the team slots, changing a team card, the new-card scroller.</summary>
public static class AlbumScene
{
    /// <summary>
    /// The screen's only card stack; Print and Layout read it through this field, so it must be
    /// assigned in Run before either is called.
    /// </summary>
    private static AlbumCardsStack _stack;
    private static AlbumTeamController _team;

    public static void Run()
    {
        // The server: a level 2 player owning five of the eight cards (Genie has copies enough for an upgrade).
        Host.DeviceId = "mara-phone";
        // The customId is the same string as Host.DeviceId just above, which pairs this device
        // with the account.
        PlayerAccount account = PlayFabStandIn.AddPlayer("A1", "Mara", customId: "mara-phone");
        account.Statistics["Level"] = 2;
        // Goblin and Minotaur carry no NumOfCardsOwned entry, so only their level is given;
        // Cyclop, Ogre and Paladin are absent, which leaves them unowned.
        account.UserData["Cards"] = "{'Wizzard':{'Level':3,'NumOfCardsOwned':5},'Genie':{'Level':2,'NumOfCardsOwned':6},"
            + "'Goblin':{'Level':1},'Minotaur':{'Level':1},'Peasant':{'Level':4,'NumOfCardsOwned':3}}";
        // Saved data: the team has Genie in slot 1, slots 2-4 empty.
        GlobalData.Load();
        // Set after GlobalData.Load, so the loaded saved data cannot overwrite it.
        GlobalData.MultiplayerGlobalData.Slot1ID = CardID.Genie;

        var game = new GameObject("Game");
        game.AddComponent<Game>();
        game.AddComponent<PlayfabManager>();
        // The clip's name is what the change step later prints from SoundManager.Played.
        game.AddComponent<SoundModel>().UpgradeBought = new AudioClip { name = "UpgradeBought" };
        // The presets: eight cards (id, rarity, arena).
        game.AddComponent<LeveledCardPresets>().Cards = new[]
        {
            (CardID.Wizzard, Common, 0), (CardID.Genie, Rare, 1), (CardID.Cyclop, Common, 2), (CardID.Minotaur, Epic, 1),
            (CardID.Goblin, Common, 0), (CardID.Ogre, Legendary, 3), (CardID.Paladin, Rare, 2), (CardID.Peasant, Epic, 0),
        }.Select(c => new CardDefinition { CardID = c.Item1, RarityTag = c.Item2, AvailableFromArena = c.Item3 }).ToList();
        // The card upgrade window that selecting a card opens.
        Host.RegisterPrefab("Windows/PlayerUpgradeWindow", Host.CreatePrefab("PlayerUpgradeWindow", null, typeof(RectTransform)));
        // The link below names the prefab "PlayerUpgradeWindow" while it is registered under
        // "Windows/PlayerUpgradeWindow"; the Chest scene pairs its window the same way.
        WindowManager wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.PlayerUpgradeWindow, PathToPrefab = "PlayerUpgradeWindow", Preload = WindowPreloadSetting.LoadAndDestroy });
        // Two frames before the login is printed, so the manager's start-up has run.
        Host.Steps(2);
        Console.WriteLine($"login: level {PlayfabManager.Instance.Player.Level}, loading {PlayfabManager.Instance.IsLoading}");

        // The album screen prefab: a scroll view holding the stack (two card children), four team slots, the new-card button.
        var root = new GameObject("AlbumScreen");
        // In Unity, components added to an inactive GameObject do not get Awake until activation,
        // so every field below is wired before the album scripts wake.
        root.SetActive(false);
        var screen = root.AddComponent<AlbumScreenController>();
        var scroll = Child(root, "Scroll").AddComponent<ScrollRect>();
        var content = Child(scroll.gameObject, "Content").GetComponent<RectTransform>();
        _stack = Child(content.gameObject, "Stack").AddComponent<AlbumCardsStack>();
        _stack.FoundCardsLayoutGroup = Child(_stack.gameObject, "Found").transform;
        _stack.LockedCardsLayoutGroup = Child(_stack.gameObject, "Locked").transform;
        _stack.CardStats = Child(_stack.gameObject, "Stats").AddComponent<Text>();
        // The found group starts with two card children, as the prefab would hold them.
        Card(_stack.FoundCardsLayoutGroup.gameObject);
        Card(_stack.FoundCardsLayoutGroup.gameObject);
        screen.CardStacks = new List<AlbumCardsStack> { _stack };
        _team = Child(root, "Team").AddComponent<AlbumTeamController>();
        var slots = new AlbumTeamSlot[4];
        for (int i = 0; i < 4; i++)
        {
            // The cast maps index 0..3 onto the enum's first four values, so slots[2] is the third
            // slot and Position matches the name "Slot" + (i + 1).
            slots[i] = Child(_team.gameObject, "Slot" + (i + 1)).AddComponent<AlbumTeamSlot>();
            slots[i].Position = (AlbumTeamSlot.SlotName)i;
            slots[i].AttachedCard = Card(slots[i].gameObject);
            slots[i].ShineObject = Child(slots[i].gameObject, "Shine");
            // The shine starts hidden and the LockedSlot starts shown; the printouts report how
            // the scripts change them.
            slots[i].ShineObject.SetActive(false);
            slots[i].LockedSlot = Child(slots[i].gameObject, "Locked");
        }
        (_team.Slot1, _team.Slot2, _team.Slot3, _team.Slot4) = (slots[0], slots[1], slots[2], slots[3]);
        var scrollerGo = Child(root, "NewCardsButton");
        var scroller = scrollerGo.AddComponent<AlbumSelectedCardScroller>();
        (scroller.Scroller, scroller.ContentPanel, scroller.ScrollSpeed) = (scroll, content, 2000f);

        // The screen change comes before activation, so the screen's Awake and Start run with the
        // album already the current screen.
        Game.ScreenMgr.ChangeScreen(ScreenID.Album.ToStringID());
        root.SetActive(true);
        Host.Step();
        Console.WriteLine("album opened (slot 1 stored, slots 2-4 filled with owned cards by rarity):");
        Print();
        // Called directly after the first frame, so the LockedSlot flags printed next come from
        // the level 2 account.
        _team.UpdateLockedSlots();
        Console.WriteLine("UpdateLockedSlots at level 2, LockedSlot shown: " + string.Join(" ", slots.Select(s => s.LockedSlot.activeSelf)));

        // Change mode: the player picked Peasant in the album and taps the team card it replaces (slot 3).
        _team.SignalOnTeamChanged.AddListener(id =>
        {
            // The signal carries only a CardID; GetSlotByCardID turns it back into the slot whose
            // Position ChangeTeamCard needs.
            AlbumTeamSlot slot = _team.GetSlotByCardID(id);
            Console.WriteLine($"  SignalOnTeamChanged({id}) from {slot.Position}; ChangeTeamCard({slot.Position}, Peasant)");
            _team.ChangeTeamCard(slot.Position, CardID.Peasant);
            // Without this refresh the stack would keep showing the card that has just left the
            // team.
            _stack.UpdateCardsState();
        });
        // Change mode must be on before the click, and the selector states are printed to show it.
        _team.EnableForChange();
        Console.WriteLine("change mode: selectors " + Selectors(slots) + "; the player taps slot 3's card");
        Host.Click(slots[2].AttachedCard.View.Button);
        Console.WriteLine($"after the change: selectors {Selectors(slots)}, "
            + $"slot 3 shine {slots[2].ShineObject.activeSelf}, sound {SoundManager.Played.LastOrDefault()?.name}, stored Slot3ID {GlobalData.MultiplayerGlobalData.Slot3ID}");
        Print();

        // A chest gave two new cards; the album refreshes and the scroller gets them.
        CardUtils.UnlockAndAddCards(new List<CardAmount> { new CardAmount(CardID.Cyclop, 1), new CardAmount(CardID.Paladin, 1) }, true);
        _stack.UpdateCardsState();
        Console.WriteLine("two new cards won (Cyclop, Paladin):");
        Print();
        // Layout sets the rows before SetNewCards, so the y positions printed next come from this
        // layout.
        Layout();
        scroller.SetNewCards(_stack.AttachedCards.Where(c => CardData.GetCachedCardData(c.LinkedCardID).IsNew).ToList());
        Console.WriteLine("scroller new cards: " + string.Join(", ", scroller.NewCards.Select(c => $"{c.LinkedCardID} (y {c.transform.position.y})")));
        // The player taps the second new card in the album, then the scroller button.
        CardController tapped = scroller.NewCards[1];
        Host.Click(tapped.View.Button);
        Console.WriteLine($"tap on {tapped.LinkedCardID}: upgrade windows {wm.OpenedWindows.Count}, still new {CardData.GetCachedCardData(tapped.LinkedCardID).IsNew}, "
            + $"list [{string.Join(", ", scroller.NewCards.Select(c => c.LinkedCardID))}], scroller shown {scrollerGo.activeSelf}");
        Host.Click(scrollerGo.GetComponent<Button>());
        // Steps frames until the open-window count moves away from one, capped at 600 frames so
        // the scene ends even if it never changes; frames holds how many it took.
        int frames = 0;
        while (wm.OpenedWindows.Count == 1 && frames < 600)
        {
            Host.Step();
            frames++;
        }
        Console.WriteLine($"scroller click: scrolled to {scroller.CardToScrollTo.LinkedCardID} in {frames} frames, content y {content.anchoredPosition.y:0.#}, "
            + $"upgrade windows {wm.OpenedWindows.Count}, still new {CardData.GetCachedCardData(scroller.CardToScrollTo.LinkedCardID).IsNew}, "
            + $"list [{string.Join(", ", scroller.NewCards.Select(c => c.LinkedCardID))}], scroller shown {scrollerGo.activeSelf}");
        // Only warnings, errors and the like are printed; plain Log entries are skipped.
        foreach (var log in Host.Logs.Where(l => l.type != LogType.Log)) Console.WriteLine($"log {log.type}: {log.message}");
    }

    private static string Selectors(AlbumTeamSlot[] slots) => string.Join(" ", slots.Select(s => s.AttachedCard.View.Selector.activeSelf ? "on" : "off"));

    private static GameObject Child(GameObject parent, string name)
    {
        // Passing RectTransform to the constructor makes every child a UI object; SetParent with
        // false keeps its local values rather than its world position.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // The card prefab: controller, clickable view with selector, level text.
    private static CardController Card(GameObject parent)
    {
        var card = Child(parent, "Card").AddComponent<CardController>();
        // The 250 height matches the row step Layout uses.
        card.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 250f);
        card.View = Child(card.gameObject, "View").AddComponent<CardView>();
        card.View.Button = card.View.gameObject.AddComponent<Button>();
        card.View.Selector = Child(card.View.gameObject, "Selector");
        card.View.Selector.SetActive(false);
        card.LevelText = Child(card.gameObject, "Level").AddComponent<TMPro.TextMeshProUGUI>();
        return card;
    }

    // The layout groups' part: shown cards in one column below a 300 high header, the locked group below the found one.
    private static void Layout()
    {
        // Worked example: with three shown found cards, the found group sits at -300 and its cards
        // at 0, -250 and -500 locally; y then becomes -300 - 750 - 100 = -1150, where the locked
        // group goes. Inactive children take no row.
        float y = -300f;
        foreach (Transform group in new[] { _stack.FoundCardsLayoutGroup, _stack.LockedCardsLayoutGroup })
        {
            ((RectTransform)group).anchoredPosition = new Vector2(0f, y);
            var shown = group.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
            for (int i = 0; i < shown.Count; i++) ((RectTransform)shown[i]).anchoredPosition = new Vector2(0f, -250f * i);
            y -= 250f * shown.Count + 100f;
        }
    }

    // Copies enough for the next level (the upgrade table); a card at its max level needs none.
    private static bool Upgradable(CardID id)
    {
        CardData data = CardData.GetCachedCardData(id);
        int need = CardUpgradeConstants.GetCardsToUpgrade(data.Level);
        // A card at its max level gets need 0, so the need > 0 check reports false even when
        // copies are owned.
        return need > 0 && data.NumOfCardsOwned >= need;
    }

    private static void Print()
    {
        foreach (Transform group in new[] { _stack.FoundCardsLayoutGroup, _stack.LockedCardsLayoutGroup })
        {
            // A card whose LevelText is empty is printed as locked; otherwise the text is printed
            // as its level, followed by the upgrade mark when Upgradable holds.
            Console.WriteLine($"  {group.name}{(group.gameObject.activeSelf ? "" : " (hidden)")}: " + string.Join(", ", group.Cast<Transform>()
                .Select(t => t.GetComponent<CardController>()).Select(c => c.LinkedCardID + (c.LevelText.text == "" ? " locked" : " L" + c.LevelText.text + (Upgradable(c.LinkedCardID) ? " upgrade" : ""))
                    + (c.gameObject.activeSelf ? "" : " (hidden: in team)"))));
        }
        Console.WriteLine($"  stats {_stack.CardStats.text}, upgrades {_stack.GetNumOfUpgrades()}, team attack {_team.GetTeamAttack()}");
        Console.WriteLine("  slots: " + string.Join(", ", new[] { _team.Slot1, _team.Slot2, _team.Slot3, _team.Slot4 }.Select(s =>
            $"{s.Position}={(s.Occupied ? s.AttachedCard.LinkedCardID.ToString() : "empty")}{(s.AttachedCard.gameObject.activeSelf ? "" : " (card hidden)")}")));
    }
}
