/*
 * Sets up 13 server accounts, builds leaderboard and profile window prefabs, and logs in as one
 * account. It then drives the window: opening it, stepping until the player's entry and then the
 * board answer, switching tabs, returning to YourPos, clicking rows and closing. The helpers share
 * the static wm and d, so wm must exist before Link runs. d moves from the prefab's display to the
 * opened window's once it is open. After each action the rows, pinned row, tabs, popup and scroll
 * are printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
using Assets.Scripts.Core.View.Window;
using Assets.Scripts.Playfab;
using Assets.Scripts.UI;
using Assets.Scripts.Windows.Leaderboard;
using DorlaVia.Server.Playfab;
using Firebase.Analytics;
using I2.Loc;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene leaderboard: the leaderboard window loads boards from the server, switches tabs, shows the player's own
/// row (rank change, tie swap) and opens a player's profile from a row.</summary>
public static class LeaderboardScene
{
    /// <summary>
    /// Assigned in Run before either Link call, which adds the window links to it.
    /// </summary>
    static WindowManager wm;
    /// <summary>
    /// Points first at the prefab's display while BuildWindow fills it, then at the opened window's
    /// Display; Board, Tabs and Row read through it.
    /// </summary>
    static LeaderboardDisplayController d;

    public static void Run()
    {
        // The title: 13 accounts (name, country or "-" for an account without a profile, crowns, daily tournament score).
        // The player Mara (P08) ties at 1500 with Lucia and Marco; her last known place was 10th (index 9).
        string[] accounts = { "Leon DE 3200 40", "Yuki JP 2900 0", "Ana BR 2500 55", "Tom US 2100 12", "ghost_77 - 1900 0",
            "Lucia ES 1500 0", "Marco IT 1500 21", "Mara ES 1500 30", "Pierre FR 1200 0", "Sven SE 900 0", "Emma GB 700 8", "Carlos ES 400 0", "Ines PT 3500 0" };
        for (int i = 0; i < accounts.Length; i++)
        {
            // Fields are name, country or "-", crowns and daily score. Ids run P01 to P13 in list
            // order, so "ghost_77 - 1900 0" becomes P05: no country, NoProfile set, 1900 Crowns
            // and no daily statistic.
            string[] a = accounts[i].Split(' ');
            PlayerAccount account = PlayFabStandIn.AddPlayer($"P{i + 1:00}", a[0], a[1] == "-" ? null : a[1]);
            account.NoProfile = a[1] == "-";
            account.Statistics["Crowns"] = int.Parse(a[2]);
            if (a[3] != "0") account.Statistics["TournamentDaily"] = int.Parse(a[3]);
            // A US account gets no flag sprite here, the case Row prints as country text when a
            // row has no sprite.
            if (a[1] != "-" && a[1] != "US") Host.RegisterSprite("Flags/Flag_" + a[1]);
        }
        PlayFabStandIn.Find("P01").Tags.Add("title.5A1B.TournamentWinnerDaily");
        // The device id is set equal to P08's custom id, the account the login reports next.
        Host.DeviceId = PlayFabStandIn.Find("P08").CustomId = "mara-phone";
        PlayFabStandIn.Find("P08").UserData["LastPosition"] = "9";

        new GameObject("Game", typeof(Game), typeof(PlayfabManager), typeof(Leaderboards));
        wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        // BuildWindow runs here, before any window opens, and also sets d. The leaderboard prefab
        // is LoadAndStore, the profile prefab LoadAndDestroy.
        Link(WindowID.LeaderboardWindow, BuildWindow(), WindowPreloadSetting.LoadAndStore);
        Link(WindowID.PlayerProfileWindow, Host.CreatePrefab("PlayerProfile", null, typeof(RectTransform), typeof(BaseWindowController)), WindowPreloadSetting.LoadAndDestroy);
        Host.Steps(2);
        Console.WriteLine($"logged in as {PlayfabManager.Instance.PlayerName} ({PlayfabManager.Instance.PlayfabId}), last position {PlayfabManager.Instance.LastPlayerPosition}");

        Console.WriteLine("open the leaderboard window");
        var window = (LeaderboardWindowController)wm.OpenWindow(WindowID.LeaderboardWindow, null).WindowController;
        d = window.Display;
        // Read right after OpenWindow, before any step, showing the window before the server
        // answers.
        Console.WriteLine($"  loading popup {d.LoadingPopUp.activeSelf}, rows {d._displayedEntries.Count}, scroller enabled {window.Scroller.enabled}; analytics: {FirebaseAnalytics.Logged.Last()}");
        // A print follows each step: first the own entry and pinned row, then the popup and the
        // rows built so far. RunFor(0.5f) comes before the full board is printed.
        Host.Step();
        Console.WriteLine($"  own entry answered: PlayerPosition {PlayfabManager.Instance.PlayerPosition}; pinned row: {Row(d.PlayerEntryDisplay)}");
        Host.Step();
        Console.WriteLine($"  board answered: loading popup {d.LoadingPopUp.activeSelf}, rows built so far {d._displayedEntries.Count}");
        Host.RunFor(0.5f);
        Board();

        Switch(d.GlobalButton, "Global");
        Switch(d.DailyButton, "Daily");
        Switch(d.CountryButton, "Country");

        Console.WriteLine("back to YourPos (loaded and recent: no server call, no popup)");
        Host.Click(d.YourPosButton);
        Host.RunFor(0.5f);
        // By crowns, the three 1500 accounts hold places 7 to 9 of 13, below Ines (3500) in first
        // place.
        Console.WriteLine($"  loading popup {d.LoadingPopUp.activeSelf}, {d._displayedEntries.Count} rows rebuilt, scroll {d.scroll.verticalNormalizedPosition:0.00} (the player's row 7 of 13)");

        Console.WriteLine("click Leon's row");
        // In crowns order Ines (3500) is row 0, so row 1 is Leon (3200).
        Host.Click(d._displayedEntries[1].ClickButton);
        WindowDetail profile = wm.GetOpenedWindow(WindowID.PlayerProfileWindow);
        // The profile window gets its context as a string dictionary; the cast throws if it is
        // anything else.
        var context = (Dictionary<string, string>)((BaseWindowController)profile.WindowController).ContextObj;
        Console.WriteLine($"  opened {profile.WindowId} with {string.Join(", ", context.Select(p => p.Key + "=" + p.Value))}");
        wm.CloseWindow(profile);
        Host.Step();

        LeaderboardEntryDisplay ghost = d._displayedEntries.First(r => r.NameText.text == "ghost_77");
        // ghost_77 is the account created with NoProfile, so this checks whether the click opens a
        // profile at all.
        Console.WriteLine($"click ghost_77's row (no profile): clicked {Host.Click(ghost.ClickButton)}, profile window open {wm.IsWindowOpened(WindowID.PlayerProfileWindow)}");

        Console.WriteLine("close button");
        Host.Click(window.CloseButton);
        Console.WriteLine($"  leaderboard open {wm.IsWindowOpened(WindowID.LeaderboardWindow)}, scroller enabled {window.Scroller.enabled}");
    }

    static void Switch(Button button, string name)
    {
        // Prints right after the click, before any step; Board prints again after two steps and
        // 0.5 of run time.
        Console.WriteLine($"click {name}: clicked {Host.Click(button)}");
        Console.WriteLine($"  shown {d.ShownLeaderboard}; tabs: {Tabs()}; loading popup {d.LoadingPopUp.activeSelf}; pinned (no entry yet): {Row(d.PlayerEntryDisplay)}");
        Host.Steps(2);
        Host.RunFor(0.5f);
        Board();
    }

    static void Board()
    {
        Console.WriteLine($"  title \"{d.LeaderboardTitle.GetComponent<TMP_Text>().text}\", scroll {d.scroll.verticalNormalizedPosition:0.00}, pinned: {Row(d.PlayerEntryDisplay)}");
        foreach (LeaderboardEntryDisplay row in d._displayedEntries)
            Console.WriteLine("    " + Row(row));
    }

    /// <summary>
    /// Global and YourPos count as on when their Active child is active; Daily counts as on when
    /// its shadow is hidden. Country is not reported here.
    /// </summary>
    static string Tabs() => $"Global {On(d.GlobalActive.activeSelf, d.GlobalButton)}, YourPos {On(d.YourPosActive.activeSelf, d.YourPosButton)}, "
        + $"Daily {On(!d.DailyInactiveShadow.activeSelf, d.DailyButton)}";

    static string On(bool marker, Button b) => (marker ? "on" : "off") + (b.interactable ? "/clickable" : "");

    static string Row(LeaderboardEntryDisplay r)
    {
        // Backgrounds are matched against the three colours set in BuildWindow; any other colour
        // prints as -.
        string color = r.Background.color == d.ColorOwn ? "own" : r.Background.color == d.ColorOdd ? "odd" : r.Background.color == d.ColorEven ? "even" : "-";
        // Fixed-width fields: position right-aligned to 3, name left-aligned to 9, crowns
        // right-aligned to 5, country left-aligned to 12. The country shows the flag's sprite
        // name, or "text:" plus the country text.
        string s = $"{r.PositionNumber.text,3} {r.NameText.text,-9}{r.CrownsNumber.text,5}  {(r.Country.sprite ? r.Country.sprite.name : "text:" + r.CountryText.text),-12} {color,-4}";
        if (r.PositionBg.gameObject.activeSelf) s += " medal " + r.PositionBg.sprite.name;
        if (r.UpdateUp.gameObject.activeSelf) s += " up " + r.UpdateUp.ValueText.text;
        if (r.UpdateDown.gameObject.activeSelf) s += " down " + r.UpdateDown.ValueText.text;
        if (r.CrownsDaily.activeSelf) s += " daily-crown";
        if (r.CrownsImage.gameObject.activeSelf) s += " icon " + r.CrownsImage.sprite.name;
        return s;
    }

    static void Link(WindowID id, GameObject prefab, WindowPreloadSetting preload)
    {
        // The prefab is registered under Windows/ plus its name, and the link carries just the
        // name.
        Host.RegisterPrefab("Windows/" + prefab.name, prefab);
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = id, PathToPrefab = prefab.name, Preload = preload });
    }

    // The window prefab: close button, scroll view whose content holds the rows, tabs, title, loading popup, pinned player row.
    static GameObject BuildWindow()
    {
        var w = Host.CreatePrefab("LeaderboardWindow", null, typeof(RectTransform), typeof(LeaderboardWindowController)).GetComponent<LeaderboardWindowController>();
        w.CloseButton = Child<Button>(w, "Close");
        w.Scroller = Child<ScrollRect>(w, "Scroll");
        // Disabled in the prefab; Run prints it on opening and after closing.
        w.Scroller.enabled = false;
        d = w.Display = Child<LeaderboardDisplayController>(w.Scroller, "Content");
        d.scroll = w.Scroller;
        d.ColorOdd = new Color(0.9f, 0.9f, 0.9f, 1f);
        d.ColorEven = Color.white;
        d.ColorOwn = new Color(1f, 0.8f, 0.2f, 1f);
        (d.MedalGold, d.MedalSilver, d.MedalBronze) = (new Sprite { name = "Gold" }, new Sprite { name = "Silver" }, new Sprite { name = "Bronze" });
        // The crowns sprite is the rows' default statistic icon; both icon paths match the Icon
        // fields in the customisation list below.
        Sprite crowns = Host.RegisterSprite("Icons/Crowns");
        Host.RegisterSprite("Icons/Trophy");
        d.EntryPrefab = Entry("Entry", null, crowns).gameObject;
        d.LoadingPopUp = Host.CreatePrefab("Loading", w.transform);
        d.LeaderboardTitle = Host.CreatePrefab("Title", w.transform, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<Localize>();
        d.PlayerEntryDisplay = Entry("PlayerRow", w.transform, crowns);
        (d.GlobalButton, d.GlobalActive, d.GlobalNonActive) = Tab(w, "Global");
        (d.YourPosButton, d.YourPosActive, d.YourPosNonActive) = Tab(w, "YourPos");
        (d.CountryButton, d.CountryActive, d.CountryNonActive) = Tab(w, "Country");
        (d.DailyButton, d.DailyInactiveShadow, _) = Tab(w, "Daily");
        (d.WeeklyButton, d.WeeklyInactiveShadow, _) = Tab(w, "Weekly");
        (d.MonthlyButton, d.MonthlyInactiveShadow, _) = Tab(w, "Monthly");
        // The inspector's customisation list (private serialized field), as the scene file holds it.
        JsonUtility.FromJsonOverwrite("{\"LeaderboardCustomization\":["
            + "{\"Leaderboard\":\"YourPos\",\"Title\":{\"Term\":\"Leaderboard/YourPosition\"},\"Icon\":\"Icons/Crowns\"},"
            + "{\"Leaderboard\":\"Global\",\"Title\":{\"Term\":\"Leaderboard/Global\"},\"Icon\":\"Icons/Crowns\"},"
            + "{\"Leaderboard\":\"TournamentDaily\",\"Title\":{\"Term\":\"Leaderboard/Daily\"},\"Icon\":\"Icons/Trophy\"}]}", d);
        return w.gameObject;
    }

    /// <summary>
    /// Returns the button plus children named Active and NonActive. For Daily, Weekly and Monthly
    /// only the first two are kept, and the child named Active becomes the inactive shadow.
    /// </summary>
    static (Button, GameObject, GameObject) Tab(Component parent, string name)
    {
        var button = Child<Button>(parent, name);
        return (button, Host.CreatePrefab("Active", button.transform), Host.CreatePrefab("NonActive", button.transform));
    }

    // A row: background + click on the root; medal, texts, flag, statistic icon (crowns by default), rank arrows and tournament crowns as children.
    static LeaderboardEntryDisplay Entry(string name, Transform parent, Sprite icon)
    {
        var r = Host.CreatePrefab(name, parent, typeof(Image), typeof(Button), typeof(LeaderboardEntryDisplay)).GetComponent<LeaderboardEntryDisplay>();
        (r.Background, r.ClickButton) = (r.GetComponent<Image>(), r.GetComponent<Button>());
        r.PositionBg = Child<Image>(r, "Medal");
        r.PositionNumber = Child<TextMeshProUGUI>(r, "Position");
        r.NameText = Child<TextMeshProUGUI>(r, "Name");
        r.CrownsNumber = Child<TextMeshProUGUI>(r, "Value");
        r.CrownsImage = Child<Image>(r, "StatIcon");
        r.CrownsImage.sprite = icon;
        r.Country = Child<Image>(r, "Flag");
        r.CountryText = Child<TextMeshProUGUI>(r, "CountryText");
        (r.UpdateUp, r.UpdateDown) = (Child<ValueDisplay>(r, "Up"), Child<ValueDisplay>(r, "Down"));
        foreach (ValueDisplay arrow in new[] { r.UpdateUp, r.UpdateDown })
            arrow.ValueText = Child<TextMeshProUGUI>(arrow, "Text");
        (r.CrownsDaily, r.CrownsWeekly, r.CrownsMonthly) = (Host.CreatePrefab("Daily", r.transform), Host.CreatePrefab("Weekly", r.transform), Host.CreatePrefab("Monthly", r.transform));
        // Arrows and tournament crowns start hidden, so Row reports only those the display turns
        // on.
        foreach (GameObject off in new[] { r.UpdateUp.gameObject, r.UpdateDown.gameObject, r.CrownsDaily, r.CrownsWeekly, r.CrownsMonthly })
            off.SetActive(false);
        return r;
    }

    static T Child<T>(Component parent, string name) where T : Component =>
        Host.CreatePrefab(name, parent.transform, typeof(T)).GetComponent<T>();
}
