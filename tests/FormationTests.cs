using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Data;
using Assets.Scripts.Objects.Formations;
using Assets.Scripts.WindowsV2.ShopWindow;
using DorlaVia.Server.Playfab;
using Firebase.Analytics;
using Newtonsoft.Json;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FormationTests : EngineTest
{
    [Fact]
    public void PositionInFormationMirrorsTheOpponentAndFallsBackToTheFirstFormation()
    {
        FormationManager manager = new GameObject("FormationManager").AddComponent<FormationManager>();
        var first = new List<Vector3> { new Vector3(1f, -2f, 7f), new Vector3(3f, -4f, 7f) };
        manager.Formations = new List<Formation>
        {
            new Formation { ID = 0, Player2Positions = first },
            new Formation { ID = 3, Player2Positions = new List<Vector3> { new Vector3(5f, -6f, 0f), new Vector3(7f, -8f, 0f) } },
        };

        // Formation 3, slot 1, with true gives the stored position (7, -8) with z replaced by
        // fixedZ.
        Assert.Equal(new Vector3(7f, -8f, FormationManager.fixedZ), manager.GetPositionInFormation(3, 1, true, 2));
        // With false, x and y are negated to mirror the opponent side: (-7, 8).
        Assert.Equal(new Vector3(-7f, 8f, FormationManager.fixedZ), manager.GetPositionInFormation(3, 1, false, 2));
        // Unknown ID 42 falls back to the list's first formation, whose slot 1 is (3, -4).
        Assert.Equal(new Vector3(3f, -4f, FormationManager.fixedZ), manager.GetPositionInFormation(42, 1, true, 2));
    }

    // Formations 0 (in use, needs level 9), 1 (bought, needs 9), 2 (level 3, 80 coins), 3 (level 4).
    static readonly string TitleFormations = "{\"Formations\":[{\"id\":\"0\",\"reqLvl\":9,\"price\":0},{\"id\":\"1\",\"reqLvl\":9,\"price\":40},"
        + "{\"id\":\"2\",\"reqLvl\":3,\"price\":80},{\"id\":\"3\",\"reqLvl\":4,\"price\":150}]}";

    /// <summary>Logs a level-3 player with the coins in, then opens a window holding the formations board.</summary>
    static List<FormationItemController> Board(int coins)
    {
        // The device ID equals the account's custom ID, so the manager logs in as account "P".
        Host.DeviceId = "D";
        PlayerAccount account = PlayFabStandIn.AddPlayer("P", "Ivo", customId: "D");
        account.Statistics["Level"] = 3;
        account.VirtualCurrency["CO"] = coins;
        PlayFabStandIn.TitleData["Formations"] = TitleFormations;
        GlobalData.Load();
        // Formations 0 and 1 count as bought before the board is built.
        GlobalData.ApplicationData.boughtFormations = new[] { 0, 1 };
        new GameObject("Game", typeof(PlayfabManager), typeof(Currency), typeof(FormationManager));
        // Two frames let login and currency loading finish before the window opens.
        Host.Steps(2);

        // One sprite per formation, formation00 through formation03, read by the entries.
        for (int i = 0; i < 4; i++)
            Host.RegisterSprite("Formations/formation0" + i);
        GameObject entry = Host.CreatePrefab("Entry", null, typeof(FormationItemController));
        var item = entry.GetComponent<FormationItemController>();
        item.Image = Host.CreatePrefab("Image", entry.transform, typeof(Image)).GetComponent<Image>();
        item.Price = Host.CreatePrefab("Price", entry.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        item.Level = Host.CreatePrefab("Level", entry.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        item.InUse = Host.CreatePrefab("InUse", entry.transform);
        item.Locked = Host.CreatePrefab("Locked", entry.transform);
        item.SelectButton = (item.Select = Host.CreatePrefab("Select", entry.transform, typeof(Button))).GetComponent<Button>();
        item.BuyButton = (item.Buy = Host.CreatePrefab("Buy", entry.transform, typeof(Button))).GetComponent<Button>();
        // Every state object starts hidden, so any shown state was switched on by the board.
        foreach (GameObject state in new[] { item.InUse, item.Select, item.Buy, item.Locked })
            state.SetActive(false);
        GameObject window = Host.CreatePrefab("FormationsWindow", null, typeof(RectTransform));
        var board = Host.CreatePrefab("Board", window.transform, typeof(FormationDisplayController)).GetComponent<FormationDisplayController>();
        board.EntryPrefab = entry;
        board._displayedEntries = new List<FormationItemController>();
        board.LoadingPopup = Host.CreatePrefab("Popup", window.transform);
        board.LoadingPopup.SetActive(false);
        Host.RegisterPrefab("Windows/Formations", window);
        Host.RegisterPrefab("Windows/Shop", Host.CreatePrefab("Shop", null, typeof(RectTransform), typeof(ShopWindowController)));
        var wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.TestWnd, PathToPrefab = "Formations", Preload = WindowPreloadSetting.LoadAndDestroy });
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.ShopWindow, PathToPrefab = "Shop", Preload = WindowPreloadSetting.LoadAndDestroy });
        Host.Step();
        wm.OpenWindow(WindowID.TestWnd, null);
        Host.Step();
        // The window is an instance of the prefab, so the live board is found in the scene rather
        // than through the board variable.
        return Object.FindObjectOfType<FormationDisplayController>()._displayedEntries;
    }

    /// <summary>
    /// One code per entry. For example, "U S B L" means formation 0 is in use, 1 is bought and
    /// selectable, 2 is buyable since its level 3 is met, and 3 is locked at level 4.
    /// </summary>
    static string States(List<FormationItemController> entries) => string.Join(" ", entries.Select(e =>
        (e.InUse.activeSelf ? "U" : "") + (e.Select.activeSelf ? "S" : "") + (e.Buy.activeSelf ? "B" : "") + (e.Locked.activeSelf ? "L" : "")));

    static GameObject Popup => Object.FindObjectOfType<FormationDisplayController>().LoadingPopup;

    static string Bought => string.Join(",", GlobalData.ApplicationData.boughtFormations);

    [Fact]
    public void LoginFillsThePlayerAndTheBoardShowsOneStatePerFormation()
    {
        // 100 coins and level 3 give formation 0 in use (default FormationID 0), 1 selectable, 2
        // buyable and 3 locked.
        var entries = Board(100);

        PlayfabManager pm = PlayfabManager.Instance;
        Assert.Equal((false, "P", "Ivo", 3, 100L), (pm.IsLoading, pm.PlayfabId, pm.PlayerName, pm.Player.Level, Currency.Instance.Coins));
        Assert.Equal("U S B L", States(entries));
        // Entry 3 shows sprite formation03, price 150 and required level 4 from title data.
        Assert.Same(Resources.Load<Sprite>("Formations/formation03"), entries[3].Image.sprite);
        Assert.Equal(("150", "4"), (entries[3].Price.text, entries[3].Level.text));
    }

    [Fact]
    public void SelectingPutsTheOldFormationBackToSelectAndSendsTheNewOne()
    {
        var entries = Board(100);
        // Selecting formation 1 swaps the in-use and select states and stores FormationID 1.
        Assert.True(Host.Click(entries[1].SelectButton));
        Assert.Equal(("S U B L", 1), (States(entries), GlobalData.ApplicationData.FormationID));
        Host.Step();
        // With cloud script refused, the second selection's call is still recorded but fails,
        // logging the error.
        PlayFabStandIn.RefuseCloudScript = true;
        Host.Click(entries[0].SelectButton);
        Host.Step();
        Assert.Equal(new[] { "UpdateFormationInfo {\"formationID\":1}", "UpdateFormationInfo {\"formationID\":0}" },
            PlayFabStandIn.CloudScriptCalls.Select(c => c.FunctionName + " " + JsonConvert.SerializeObject(c.FunctionParameter)));
        Assert.StartsWith("Formation update unsuccessful!", Host.Logs.Single(l => l.type == LogType.Error).message);
    }

    [Fact]
    public void BuyingWithJustEnoughCoinsTakesThePriceOnceTheServerAgrees()
    {
        // 80 coins exactly equals formation 2's price.
        var entries = Board(80);
        Assert.True(Host.Click(entries[2].BuyButton));
        // The popup stays up while the BuyFormation call waits for the reply delivered by the next
        // Step.
        Assert.True(Popup.activeSelf);
        Assert.Equal("BuyFormation {\"formationID\":\"2\"}", PlayFabStandIn.CloudScriptCalls.Select(c => c.FunctionName + " " + JsonConvert.SerializeObject(c.FunctionParameter)).Single());
        Host.Step();
        // The reply takes 80 coins, adds formation 2 to the bought list and turns its Buy state
        // into Select.
        Assert.Equal((false, 0L, "0,1,2", "U S S L"), (Popup.activeSelf, Currency.Instance.Coins, Bought, States(entries)));
    }

    [Fact]
    public void ARefusedBuyHidesThePopupAndLogsTheErrorOnly()
    {
        var entries = Board(100);
        // A refused buy leaves coins, the bought list and every state as they were, hiding only
        // the popup.
        PlayFabStandIn.RefuseCloudScript = true;
        Host.Click(entries[2].BuyButton);
        Host.Step();
        Assert.Equal((false, 100L, "0,1", "U S B L"), (Popup.activeSelf, Currency.Instance.Coins, Bought, States(entries)));
        Assert.Contains(Host.Logs, l => l.type == LogType.Error && l.message.StartsWith("Formation buy unsuccessful!"));
    }

    [Fact]
    public void TooFewCoinsOpenTheShopOnTheCoinsTabAsAChildOfTheBoardsWindow()
    {
        // 79 coins is one short of the 80 price, so no server call is made.
        var entries = Board(79);
        Host.Click(entries[2].BuyButton);
        Host.Step();

        // The shop opens on the Coins tab as child 0 of the formations window and logs a shop
        // analytics event.
        WindowDetail shop = WindowManager.Instance.GetOpenedWindow(WindowID.ShopWindow);
        Assert.Equal(ShopWindowController.Tab.Coins, ((ShopWindowController)shop.WindowController).ContextObj);
        Assert.Same(shop.WindowController, WindowManager.Instance.GetOpenedWindow(WindowID.TestWnd).WindowController.GetChildAt(0));
        Assert.Equal("shop_screen_show tab=Coins screen=FormationWindow", FirebaseAnalytics.Logged.Last());
        Assert.Equal((false, 79L, "0,1", 0), (Popup.activeSelf, Currency.Instance.Coins, Bought, PlayFabStandIn.CloudScriptCalls.Count));
    }

    [Fact]
    public void SavedDataIsReadBackAndAMissingFileGivesDefaults()
    {
        // With no saved file, Load gives FormationID 0 and an empty bought list.
        GlobalData.Load();
        Assert.Equal((0, 0), (GlobalData.ApplicationData.FormationID, GlobalData.ApplicationData.boughtFormations.Length));
        GlobalData.ApplicationData.FormationID = 2;
        GlobalData.ApplicationData.boughtFormations = new[] { 0, 2 };
        GlobalData.ApplicationDS.Save();
        // The in-memory change to 5 is discarded by the next Load, which rereads the saved 2.
        GlobalData.ApplicationData.FormationID = 5;
        GlobalData.Load();
        Assert.Equal((2, "0,2"), (GlobalData.ApplicationData.FormationID, Bought));
    }
}
