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
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeaderboardTests : EngineTest
{
    /// <summary>
    /// Manager shared by every fact. Each test class instance builds its own manager in the
    /// constructor.
    /// </summary>
    readonly WindowManager wm;
    LeaderboardWindowController w;
    LeaderboardDisplayController d;

    // Accounts P1..P6: crowns 900, 800, 500 (tied with the player P5, who was added after P3), 400 (no profile), 500, 100.
    public LeaderboardTests()
    {
        int[] crowns = { 900, 800, 500, 400, 500, 100 };
        string[] countries = { "DE", "DE", "ES", null, "ES", "ES" };
        for (int i = 0; i < crowns.Length; i++)
            Account("P" + (i + 1), crowns[i], countries[i]).NoProfile = i == 3;
        // P2's weekly-winner tag is what shows CrownsWeekly on its row.
        PlayFabStandIn.Find("P2").Tags.Add("title.X.TournamentWinnerWeekly");
        // P1 is the only account with a daily tournament score, 7.
        PlayFabStandIn.Find("P1").Statistics["TournamentDaily"] = 7;
        // The device ID matches P5's custom ID, so login picks P5 as the player.
        Host.DeviceId = PlayFabStandIn.Find("P5").CustomId = "D";
        // Only Spain has a flag sprite. DE rows fall back to country text, and P4's null country
        // gives empty text.
        Host.RegisterSprite("Flags/Flag_ES");
        new GameObject("Game", typeof(Game), typeof(PlayfabManager), typeof(Leaderboards));
        wm = new GameObject("WM").AddComponent<WindowManager>();
        Link(WindowID.LeaderboardWindow, Window(), WindowPreloadSetting.LoadAndStore);
        Link(WindowID.PlayerProfileWindow, Host.CreatePrefab("Profile", null, typeof(RectTransform), typeof(BaseWindowController)), WindowPreloadSetting.LoadAndDestroy);
    }

    static PlayerAccount Account(string id, int crowns, string country)
    {
        // Names reuse the digits after the first letter, for example P3 becomes N3.
        var a = PlayFabStandIn.AddPlayer(id, "N" + id.Substring(1), country);
        a.Statistics["Crowns"] = crowns;
        return a;
    }

    void Link(WindowID id, GameObject prefab, WindowPreloadSetting preload)
    {
        // The registered path is "Windows/" plus the enum name, matching PathToPrefab.
        Host.RegisterPrefab("Windows/" + id, prefab);
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = id, PathToPrefab = id.ToString(), Preload = preload });
    }

    GameObject Window()
    {
        w = Host.CreatePrefab("LB", null, typeof(RectTransform), typeof(LeaderboardWindowController)).GetComponent<LeaderboardWindowController>();
        w.CloseButton = Child<Button>(w);
        w.Scroller = Child<ScrollRect>(w);
        // The prefab's scroller starts disabled. The first fact checks that opening enables it and
        // closing disables it again.
        w.Scroller.enabled = false;
        d = w.Display = Child<LeaderboardDisplayController>(w.Scroller);
        d.scroll = w.Scroller;
        (d.ColorOdd, d.ColorEven, d.ColorOwn) = (Color.black, Color.white, Color.red);
        d.MedalGold = new Sprite { name = "Gold" };
        d.EntryPrefab = Entry(null).gameObject;
        d.LoadingPopUp = Host.CreatePrefab("Loading", w.transform);
        d.PlayerEntryDisplay = Entry(w.transform);
        // The tab fields share a naming pattern, so reflection assigns each tab's Button, Active
        // and NonActive objects.
        foreach (string tab in new[] { "Global", "YourPos", "Country" })
        {
            typeof(LeaderboardDisplayController).GetField(tab + "Button").SetValue(d, Child<Button>(w));
            typeof(LeaderboardDisplayController).GetField(tab + "Active").SetValue(d, Host.CreatePrefab("on", w.transform));
            typeof(LeaderboardDisplayController).GetField(tab + "NonActive").SetValue(d, Host.CreatePrefab("off", w.transform));
        }
        d.DailyButton = Child<Button>(w);
        d.DailyInactiveShadow = Host.CreatePrefab("shadow", w.transform);
        return w.gameObject;
    }

    static LeaderboardEntryDisplay Entry(Transform parent)
    {
        var r = Host.CreatePrefab("Row", parent, typeof(Image), typeof(Button), typeof(LeaderboardEntryDisplay)).GetComponent<LeaderboardEntryDisplay>();
        (r.Background, r.ClickButton) = (r.GetComponent<Image>(), r.GetComponent<Button>());
        (r.PositionBg, r.Country, r.CrownsImage) = (Child<Image>(r), Child<Image>(r), Child<Image>(r));
        (r.PositionNumber, r.NameText, r.CrownsNumber, r.CountryText) = (Child<TextMeshProUGUI>(r), Child<TextMeshProUGUI>(r), Child<TextMeshProUGUI>(r), Child<TextMeshProUGUI>(r));
        (r.UpdateUp, r.UpdateDown) = (Child<ValueDisplay>(r), Child<ValueDisplay>(r));
        r.UpdateUp.ValueText = Child<TextMeshProUGUI>(r.UpdateUp);
        r.UpdateDown.ValueText = Child<TextMeshProUGUI>(r.UpdateDown);
        r.CrownsWeekly = Host.CreatePrefab("Weekly", r.transform);
        // The weekly marker starts hidden, so only a winner's row shows it.
        r.CrownsWeekly.SetActive(false);
        return r;
    }

    static T Child<T>(Component parent) where T : Component => Host.CreatePrefab(typeof(T).Name, parent.transform, typeof(T)).GetComponent<T>();

    void Open(string lastPosition = null)
    {
        // P5's stored LastPosition is compared with the new rank to pick the arrow on the player's
        // row.
        if (lastPosition != null) PlayFabStandIn.Find("P5").UserData["LastPosition"] = lastPosition;
        // Two frames let login finish before the window opens and starts loading.
        Host.Steps(2);
        w = (LeaderboardWindowController)wm.OpenWindow(WindowID.LeaderboardWindow, null).WindowController;
        d = w.Display;
    }

    List<LeaderboardEntryDisplay> Rows()
    {
        // Half a second of frames lets the display finish building every row.
        Host.RunFor(0.5f);
        return d._displayedEntries;
    }

    static string Text(LeaderboardEntryDisplay r) => r.PositionNumber.text + " " + r.NameText.text + " " + r.CrownsNumber.text + " " +
        (r.Country.sprite ? r.Country.sprite.name : r.CountryText.text) + (r.UpdateUp.gameObject.activeSelf ? " up" + r.UpdateUp.ValueText.text : "")
        + (r.UpdateDown.gameObject.activeSelf ? " down" + r.UpdateDown.ValueText.text : "");

    [Fact]
    public void OpeningLoadsTheBoardAndBuildsRowsOverFrames()
    {
        Open();
        Assert.True(d.LoadingPopUp.activeSelf);
        Assert.True(w.Scroller.enabled);
        Assert.Equal("screen_view screen_name=LeaderboardWindowController screen_class=Menu", FirebaseAnalytics.Logged.Last());
        // One frame fills the player row at place 3. P5 ties P3 at 500 and is listed first.
        Host.Step();
        Assert.Equal("3 N5 500 Flag_ES", Text(d.PlayerEntryDisplay));
        Host.Step();
        Assert.False(d.LoadingPopUp.activeSelf);
        // The next frame hides the loading popup with only the first row built.
        Assert.Single(d._displayedEntries);
        var rows = Rows();
        Assert.Equal(new[] { "1 N1 900 DE", "2 N2 800 DE", "3 N5 500 Flag_ES", "4 N3 500 Flag_ES", "5 N4 400 ", "6 N6 100 Flag_ES" }, rows.Select(Text));
        // Colors follow position parity, with the player's third place in red.
        Assert.Equal(new[] { Color.black, Color.white, Color.red, Color.white, Color.black, Color.white }, rows.Select(r => r.Background.color));
        // Only first place gets the gold medal. Second place has its medal background hidden.
        Assert.Equal("Gold", rows[0].PositionBg.sprite.name);
        Assert.False(rows[1].PositionBg.gameObject.activeSelf);
        Assert.True(rows[1].CrownsWeekly.activeSelf);
        Assert.True(Host.Click(w.CloseButton));
        Assert.False(wm.IsWindowOpened(WindowID.LeaderboardWindow));
        Assert.False(w.Scroller.enabled);
    }

    [Fact]
    public void TabsSwitchBoardsAndMoveTheListeners()
    {
        Open();
        Rows();
        var yourPos = Leaderboards.Instance.GetLeaderboard(LeaderboardType.YourPos);
        // Switching to Daily disables its button, hides its shadow and resets the YourPos tab to
        // inactive.
        Assert.True(Host.Click(d.DailyButton));
        Assert.Equal(LeaderboardType.TournamentDaily, d.ShownLeaderboard);
        Assert.False(d.DailyButton.interactable || d.DailyInactiveShadow.activeSelf);
        Assert.True(d.YourPosButton.interactable && d.YourPosNonActive.activeSelf && !d.YourPosActive.activeSelf);
        Assert.Empty(d._displayedEntries);
        Assert.True(d.LoadingPopUp.activeSelf);
        // P5 has no daily score, so the player row shows dashes.
        Assert.StartsWith("--- N5 --- ", Text(d.PlayerEntryDisplay));
        // A YourPos load signal no longer hides the popup, because the display now listens to the
        // daily board.
        yourPos.SignalOnLoaded.Dispatch();
        Assert.True(d.LoadingPopUp.activeSelf);
        Host.Steps(2);
        Assert.Equal(new[] { "1 N1 7 DE" }, Rows().Select(Text));
        // After 61 seconds, switching back to YourPos shows the loading popup again and reloads
        // all six rows.
        Host.RunFor(61f);
        Host.Click(d.GlobalButton);
        Host.Click(d.YourPosButton);
        Assert.True(d.LoadingPopUp.activeSelf);
        Host.Steps(2);
        Assert.Equal(6, Rows().Count);
    }

    /// <summary>
    /// The player's PlayerPosition is 2 (shown as 3). LastPosition "4" gives up 2, "0" gives down
    /// 2, and no stored value shows no arrow.
    /// </summary>
    [Theory]
    [InlineData("4", " up2")]
    [InlineData("0", " down2")]
    [InlineData(null, "")]
    public void OwnRowShowsTheRankChangeAndTakesTheTiedPlace(string last, string arrow)
    {
        Open(last);
        Host.Steps(2);
        Assert.Equal("3 N5 500 Flag_ES" + arrow, Text(d.PlayerEntryDisplay));
        Assert.Equal("3 N5 500 Flag_ES" + arrow, Text(Rows()[2]));
        Host.Click(d.GlobalButton);
        Host.Steps(2);
        Assert.Equal(2, PlayfabManager.Instance.PlayerPosition);
        Assert.Equal("3 N5 500 Flag_ES" + arrow, Text(d.PlayerEntryDisplay));
        Assert.Equal(new[] { "3 N5 500 Flag_ES" + arrow, "4 N3 500 Flag_ES", "5 N4 400 " }, Rows().Skip(2).Take(3).Select(Text));
    }

    [Fact]
    public void RowOpensTheProfileUnlessItHasNone()
    {
        Open();
        Host.Steps(2);
        var rows = Rows();
        // Row 3 is P3, whose profile window opens with its ID, name and country as context.
        Assert.True(Host.Click(rows[3].ClickButton));
        Assert.Equal(new Dictionary<string, string> { ["ID"] = "P3", ["Name"] = "N3", ["Country"] = "ES" },
            (Dictionary<string, string>)((BaseWindowController)wm.GetOpenedWindow(WindowID.PlayerProfileWindow).WindowController).ContextObj);
        wm.CloseWindow(WindowID.PlayerProfileWindow);
        // Row 4 is P4, which has no profile, so no window opens and no rank arrow is shown.
        Host.Click(rows[4].ClickButton);
        Assert.False(wm.IsWindowOpened(WindowID.PlayerProfileWindow));
        Assert.False(rows[4].UpdateUp.gameObject.activeSelf || rows[4].UpdateDown.gameObject.activeSelf);
    }

    [Fact]
    public void CountryBoardKeepsThePlayersCountryRenumbered()
    {
        Open();
        Host.Steps(2);
        Host.Click(d.CountryButton);
        Host.Steps(2);
        // The Country tab keeps only Spain's players, numbered from 1, with P3 listed before P5
        // here.
        Assert.Equal(new[] { "1 N3 500 Flag_ES", "2 N5 500 Flag_ES", "3 N6 100 Flag_ES" }, Rows().Select(Text));
        Assert.Equal("2 N5 500 Flag_ES", Text(d.PlayerEntryDisplay));
        Assert.Equal(2, PlayfabManager.Instance.PlayerPosition);
    }

    // Seven accounts above and below put the player at row 10 of 20 on YourPos; Country (player row 2 of 3) between.
    [Fact]
    public void ScrollGoesToThePlayersPlaceOnYourPos()
    {
        for (int i = 0; i < 7; i++)
        {
            Account("F" + i, 2000 + i, "DE");
            Account("L" + i, 10 + i, "DE");
        }
        Open();
        Host.Steps(2);
        Rows();
        // Player row 10 of 20 gives a normalized position of 0.55, compared to three digits. The
        // three-row Country board stays at the top, 1.
        Assert.Equal(0.55f, d.scroll.verticalNormalizedPosition, 3);
        Host.Click(d.CountryButton);
        Host.Steps(2);
        Rows();
        Assert.Equal(1f, d.scroll.verticalNormalizedPosition);
        Host.Click(d.YourPosButton);
        // Returning to YourPos shows no loading popup and scrolls back to 0.55.
        Assert.False(d.LoadingPopUp.activeSelf);
        Rows();
        Assert.Equal(0.55f, d.scroll.verticalNormalizedPosition, 3);
    }
}
