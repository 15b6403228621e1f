/*
 * Tests the album screen: card stacks, the four team slots and the new-card scroller. Login
 * registers a player, card presets and a window manager, then leaves an inactive "Album" root in
 * _root. Each test then builds its UI under that root with Stack, Team, Card and Child, and
 * activates it. Because the root is inactive, the added behaviours get no Awake or OnEnable until
 * then. The assertions read linked card IDs in sibling order, the team slots saved in GlobalData,
 * texts, logs and _wm.OpenedWindows. Every test must call Login first, because it sets both shared
 * fields.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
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
using Xunit;

public class AlbumTests : EngineTest
{
    WindowManager _wm;
    GameObject _root;

    // Logs in owning the cards (of six presets, and `more` from Paladin on) with team slot 1 saved; the album root stays inactive.
    void Login(string cards, CardID slot1 = CardID.Undefined, int more = 0)
    {
        // The player is registered with this same custom id, and its "Cards" user data is the JSON
        // of owned cards and their levels or new flags.
        Host.DeviceId = "D";
        PlayFabStandIn.AddPlayer("P", "P", customId: "D").UserData["Cards"] = cards;
        GlobalData.Load();
        // Set after GlobalData.Load, so it overrides whatever slot 1 the loaded data held.
        GlobalData.MultiplayerGlobalData.Slot1ID = slot1;
        var game = new GameObject("Game", typeof(Game), typeof(PlayfabManager), typeof(SoundModel));
        // The change-card test expects this clip to be the last sound played.
        game.GetComponent<SoundModel>().UpgradeBought = new AudioClip();
        // (card, rarity 0 Common .. 3 Legendary, arena)
        game.AddComponent<LeveledCardPresets>().Cards = new[]
        {
            (CardID.Wizzard, 0, 2), (CardID.Genie, 1, 0), (CardID.Cyclop, 0, 1), (CardID.Minotaur, 2, 0), (CardID.Goblin, 3, 3), (CardID.Ogre, 2, 2),
        }.Concat(Enumerable.Range(7, more).Select(i => ((CardID)i, i % 4, i % 3))).Select(c => new CardDefinition { CardID = c.Item1, RarityTag = (PlayerRarityTag)c.Item2, AvailableFromArena = c.Item3 }).ToList();
        // PlayerUpgradeWindow is the only window link, so opening a card's upgrade window appears
        // as exactly one entry in _wm.OpenedWindows.
        Host.RegisterPrefab("Windows/Up", Host.CreatePrefab("Up", null, typeof(RectTransform)));
        _wm = new GameObject("WM").AddComponent<WindowManager>();
        _wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.PlayerUpgradeWindow, PathToPrefab = "Up", Preload = WindowPreloadSetting.LoadAndDestroy });
        Host.Steps(2);
        _root = new GameObject("Album");
        // Deactivated before any album component is added, so their start-up waits for the test's
        // _root.SetActive(true).
        _root.SetActive(false);
        // Starts empty; each Stack call appends its stack to this list.
        _root.AddComponent<AlbumScreenController>().CardStacks = new List<AlbumCardsStack>();
        Game.ScreenMgr.ChangeScreen("Album");
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static CardController Card(GameObject parent)
    {
        // The card gets the fields the tests read: a View with a Button and Selector, and a level
        // text.
        var card = Child(parent, "Card").AddComponent<CardController>();
        card.View = Child(card.gameObject, "View").AddComponent<CardView>();
        card.View.Button = card.View.gameObject.AddComponent<Button>();
        card.View.Selector = Child(card.View.gameObject, "Selector");
        card.LevelText = Child(card.gameObject, "Level").AddComponent<TMPro.TextMeshProUGUI>();
        return card;
    }

    /// <summary>
    /// The cards argument only sets how many placeholder cards are put under the Found group. The
    /// stack itself links them to presets and moves them between groups, and it may create more.
    /// With 2 placeholders and six presets, both groups together hold six cards.
    /// </summary>
    AlbumCardsStack Stack(int cards)
    {
        var stack = Child(_root, "Stack").AddComponent<AlbumCardsStack>();
        stack.FoundCardsLayoutGroup = Child(stack.gameObject, "Found").transform;
        stack.LockedCardsLayoutGroup = Child(stack.gameObject, "Locked").transform;
        stack.CardStats = Child(stack.gameObject, "Stats").AddComponent<Text>();
        for (int i = 0; i < cards; i++) Card(stack.FoundCardsLayoutGroup.gameObject);
        _root.GetComponent<AlbumScreenController>().CardStacks.Add(stack);
        return stack;
    }

    AlbumTeamController Team()
    {
        var team = Child(_root, "Team").AddComponent<AlbumTeamController>();
        var s = new AlbumTeamSlot[4];
        for (int i = 0; i < 4; i++)
        {
            s[i] = Child(team.gameObject, "Slot" + i).AddComponent<AlbumTeamSlot>();
            // SlotName is cast from 0..3, so s[0] is Slot1 and s[3] is Slot4.
            s[i].Position = (AlbumTeamSlot.SlotName)i;
            s[i].AttachedCard = Card(s[i].gameObject);
            s[i].ShineObject = Child(s[i].gameObject, "Shine");
            // Starts hidden, so a visible shine proves the slot filled it on activation.
            s[i].ShineObject.SetActive(false);
        }
        (team.Slot1, team.Slot2, team.Slot3, team.Slot4) = (s[0], s[1], s[2], s[3]);
        return team;
    }

    /// <summary>
    /// Children come in sibling order, so the arrays check display order. With shownOnly, inactive
    /// cards are left out.
    /// </summary>
    static CardID[] Ids(Transform group, bool shownOnly = false) =>
        group.Cast<Transform>().Where(t => !shownOnly || t.gameObject.activeSelf).Select(t => t.GetComponent<CardController>().LinkedCardID).ToArray();

    /// <summary>
    /// Maps each card of the group to its preset's (rarity, arena), to check sort keys whatever the
    /// card IDs are.
    /// </summary>
    static (int rarity, int arena)[] Keys(Transform group) =>
        Ids(group).Select(id => LeveledCardPresets.Instance.Cards.Find(c => c.CardID == id)).Select(d => ((int)d.RarityTag, d.AvailableFromArena)).ToArray();

    [Fact]
    public void StackLinksOwnedCardsByRarityAndLockedByArenaThenMovesThem()
    {
        Login("{'Goblin':{'Level':2},'Wizzard':{'Level':3},'Genie':{}}", CardID.Genie);
        var stack = Stack(2);
        _root.SetActive(true);

        // Found cards are ordered by rarity: Wizzard 0, Genie 1, Goblin 3. Locked ones are ordered
        // by arena, then by rarity descending: Minotaur (arena 0), Cyclop (1), Ogre (2).
        Assert.Equal(new[] { CardID.Wizzard, CardID.Genie, CardID.Goblin }, Ids(stack.FoundCardsLayoutGroup));
        Assert.Equal(new[] { CardID.Minotaur, CardID.Cyclop, CardID.Ogre }, Ids(stack.LockedCardsLayoutGroup));
        // The second attached card is expected hidden. Genie, saved in slot 1, is the card shown
        // again at the end, once Wizzard takes the slot.
        Assert.False(stack.AttachedCards[1].gameObject.activeSelf);
        // Owned over total presets: 3 owned of 6.
        Assert.Equal("3/6", stack.CardStats.text);
        Assert.Equal(3, stack.GetNumOfUpgrades());

        // Wizzard replaces Genie in the team and the locked cards are won.
        GlobalData.MultiplayerGlobalData.Slot1ID = CardID.Wizzard;
        CardUtils.UnlockAndAddCards(new[] { CardID.Cyclop, CardID.Minotaur, CardID.Ogre }.Select(id => new CardAmount(id, 1)).ToList(), false);
        stack.UpdateCardsState();
        // The newly owned cards come after the existing found ones, in their locked order
        // (Minotaur, Cyclop, Ogre), not re-sorted by rarity. Wizzard is left out because it is now
        // the slot 1 card.
        Assert.Equal(new[] { CardID.Genie, CardID.Goblin, CardID.Minotaur, CardID.Cyclop, CardID.Ogre }, Ids(stack.FoundCardsLayoutGroup, true));
        // The locked group hides once it is empty.
        Assert.False(stack.LockedCardsLayoutGroup.gameObject.activeSelf);
        Assert.Equal("6/6", stack.CardStats.text);
    }

    [Fact]
    public void StackWithMoreCardsThanPresetsDisablesTheExtrasWithAnErrorAndSortsPast16CardsWithTieBreaks()
    {
        // With more = 20, presets 7..26 are added, giving 26 presets in all, so 2 of the 28
        // placeholders are left over.
        Login("{}", more: 20);
        var stack = Stack(28);
        _root.SetActive(true);

        Assert.Equal(26, stack.AttachedCards.Count);
        Assert.Equal(2, stack.GetComponentsInChildren<CardController>(true).Count(c => !c.gameObject.activeSelf));
        Assert.Contains(Host.Logs, l => l.type == LogType.Error && l.message.StartsWith("Too many cards"));
        // List.Sort is not stable past 16 items: only a tie-break in the comparison keeps ties in order.
        var locked = Keys(stack.LockedCardsLayoutGroup);
        Assert.Equal(locked.OrderBy(k => k.arena).ThenByDescending(k => k.rarity), locked);
        // Deactivating first means the new stack, built below, does its start-up only when the
        // root is reactivated, after every card is owned.
        _root.SetActive(false);
        CardUtils.UnlockAndAddCards(stack.AttachedCards.Select(c => new CardAmount(c.LinkedCardID, 1)).ToList(), false);
        var found = Stack(1).FoundCardsLayoutGroup;
        _root.SetActive(true);
        // Once every card is owned, found cards sort by rarity ascending, then arena descending.
        Assert.Equal(Keys(found).OrderBy(k => k.rarity).ThenByDescending(k => k.arena), Keys(found));
    }

    [Fact]
    public void EmptySlotsTakeOwnedCardsByRarityAndRefreshTheAlbum()
    {
        Login("{'Goblin':{'Level':2},'Wizzard':{'Level':3},'Cyclop':{}}", CardID.Cyclop);
        var stack = Stack(1);
        var team = Team();
        _root.SetActive(true);

        var saved = GlobalData.MultiplayerGlobalData;
        // Slot 1 keeps Cyclop. Empty slots take the remaining owned cards by rarity: Wizzard (0),
        // then Goblin (3). Only three cards are owned, so slot 4 stays Undefined.
        Assert.Equal((CardID.Cyclop, CardID.Wizzard, CardID.Goblin, CardID.Undefined), (saved.Slot1ID, saved.Slot2ID, saved.Slot3ID, saved.Slot4ID));
        Assert.True(team.Slot3.Occupied && team.Slot3.AttachedCard.gameObject.activeSelf && team.Slot3.ShineObject.activeSelf);
        Assert.False(team.Slot4.Occupied || team.Slot4.AttachedCard.gameObject.activeSelf);
        // Every owned card sits in the team, so the stack shows no found card.
        Assert.Empty(Ids(stack.FoundCardsLayoutGroup, true));
        Assert.Equal(10f + 12f + 11f, team.GetTeamAttack());
        Assert.Same(team.Slot3.AttachedCard, team.GetCardFromTeam(CardID.Goblin));
        Assert.Same(team.Slot2, team.GetSlotByCardID(CardID.Wizzard));
        Assert.Null(team.GetCardFromTeam(CardID.Ogre));

        CardData.GetCachedCardData(CardID.Goblin).Level = 5;
        team.UpdateSlot(CardID.Goblin);
        Assert.Equal("5", team.Slot3.AttachedCard.LevelText.text);
        // Raising Goblin from level 2 to 5 and refreshing only its slot raises the team attack
        // from 33 to 37.
        Assert.Equal(10f + 12f + 15f, team.GetTeamAttack());
    }

    [Fact]
    public void SlotBelowItsUnlockLevelLocksAndStaysEmpty()
    {
        Login("{'Wizzard':{},'Cyclop':{}}");
        var team = Team();
        team.Slot2.UnlockLevel = 2;
        team.Slot2.LockedSlot = Child(team.Slot2.gameObject, "Lock");
        // Called before activation, so slot 2 is already locked when the slots fill.
        team.UpdateLockedSlots();
        _root.SetActive(true);
        Assert.True(team.Slot2.LockedSlot.activeSelf);
        var saved = GlobalData.MultiplayerGlobalData;
        // Slot 2 is skipped, so Cyclop, the second owned card, lands in slot 3.
        Assert.Equal((CardID.Wizzard, CardID.Undefined, CardID.Cyclop), (saved.Slot1ID, saved.Slot2ID, saved.Slot3ID));
    }

    [Fact]
    public void ChangeModeClickSignalsTheSlotCardAndChangeTeamCardStoresTheNewOne()
    {
        Login("{'Wizzard':{},'Cyclop':{},'Genie':{},'Goblin':{},'Ogre':{}}", CardID.Genie);
        var team = Team();
        _root.SetActive(true);
        var signalled = new List<CardID>();
        team.SignalOnTeamChanged.AddListener(signalled.Add);

        team.EnableForChange();
        Assert.True(team.Slot2.AttachedCard.View.Selector.activeSelf);
        // In change mode a click reports the slot's card (Wizzard, filled into slot 2) through
        // SignalOnTeamChanged and opens no window.
        Assert.True(Host.Click(team.Slot2.AttachedCard.View.Button));
        Assert.Equal(new[] { CardID.Wizzard }, signalled);
        Assert.Empty(_wm.OpenedWindows);

        team.ChangeTeamCard(AlbumTeamSlot.SlotName.Slot2, CardID.Goblin);
        Assert.Equal(CardID.Goblin, GlobalData.MultiplayerGlobalData.Slot2ID);
        Assert.Equal(CardID.Goblin, team.Slot2.AttachedCard.LinkedCardID);
        // Storing the new card also ends change mode, so the next click opens the upgrade window
        // instead of signalling.
        Assert.False(team.Slot2.AttachedCard.View.Selector.activeSelf);
        Assert.Same(SoundModel.Instance.UpgradeBought, SoundManager.Played.Last());
        Host.Click(team.Slot2.AttachedCard.View.Button);
        Assert.Single(signalled);
        Assert.Single(_wm.OpenedWindows);
    }

    [Fact]
    public void ScrollerDropsTheCancelledCardScrollsToTheFirstNewCardSelectsItAndHidesWhenNoneAreLeft()
    {
        Login("{'Wizzard':{'IsNew':true},'Cyclop':{'IsNew':true}}");
        var scroll = Child(_root, "Scroll").AddComponent<ScrollRect>();
        var content = Child(scroll.gameObject, "Content").GetComponent<RectTransform>();
        CardController first = Card(content.gameObject), second = Card(content.gameObject);
        var rect = (RectTransform)first.transform;
        (rect.sizeDelta, rect.anchoredPosition) = (new Vector2(100f, 200f), new Vector2(0f, -1000f));
        var scroller = Child(_root, "NewCards").AddComponent<AlbumSelectedCardScroller>();
        (scroller.Scroller, scroller.ContentPanel, scroller.ScrollSpeed) = (scroll, content, 600f);
        _root.SetActive(true);
        first.LinkCard(CardID.Wizzard);
        second.LinkCard(CardID.Cyclop);

        // A null list hides the scroller.
        scroller.SetNewCards(null);
        Assert.False(scroller.gameObject.activeSelf);
        scroller.gameObject.SetActive(true);
        scroller.SetNewCards(new List<CardController> { first, second });
        // The second new card is selected elsewhere: it leaves the list.
        CardData.GetCachedCardData(CardID.Cyclop).CancelNewState();
        Assert.Equal(new[] { first }, scroller.NewCards);
        Host.Click(scroller.GetComponent<Button>());
        Host.Step(0.1f);
        Assert.Equal(70f, content.anchoredPosition.y, 3);
        Host.RunFor(2f, 0.1f);
        // After scrolling ends, the content must lie within 10 units below 860.
        Assert.InRange(content.anchoredPosition.y, 1000f - 140f - 10f, 1000f - 140f);
        // Reaching and selecting the card clears its new flag, which leaves the list empty, so the
        // scroller hides.
        Assert.False(CardData.GetCachedCardData(CardID.Wizzard).IsNew);
        Assert.Single(_wm.OpenedWindows);
        Assert.Empty(scroller.NewCards);
        Assert.False(scroller.gameObject.activeSelf);
    }
}
