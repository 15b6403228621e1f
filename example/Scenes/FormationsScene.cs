/*
 * Plays the formations flow end to end. The server gets an account and a formations list, the save
 * file is written and read back, and the login answers after two host steps. The formations window
 * is then opened from prefabs built here. Buttons on the board's entries are clicked while the
 * server is set to accept or refuse CloudScript calls. After each click the scene prints the entry
 * states, coins, saved formation fields and the last call or error. The final buy costs more than
 * the coins left, and the scene checks for a shop window opened as a child of the formations
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Data;
using Assets.Scripts.WindowsV2.ShopWindow;
using DorlaVia.Server.Playfab;
using Firebase.Analytics;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene formations: the login, the formations board, choosing a formation (which sends it), buying one.</summary>
public static class FormationsScene
{
    public static void Run()
    {
        // The server: the player's account (level 3, 100 coins) and the formations in the title data.
        Host.DeviceId = "mara-phone";
        PlayerAccount account = PlayFabStandIn.AddPlayer("A1", "Mara", customId: "mara-phone");
        account.Statistics["Level"] = 3;
        account.VirtualCurrency["CO"] = 100;
        // With level 3 and 100 coins, formation 3 needs level 5 and formation 4 costs 120. Once
        // formation 2 is bought for 80, 20 coins remain, which is the case the last buy runs into.
        PlayFabStandIn.TitleData["Formations"] = "{\"Formations\":[{\"id\":\"0\",\"reqLvl\":1,\"price\":0},"
            + "{\"id\":\"1\",\"reqLvl\":1,\"price\":40},{\"id\":\"2\",\"reqLvl\":2,\"price\":80},"
            + "{\"id\":\"3\",\"reqLvl\":5,\"price\":150},{\"id\":\"4\",\"reqLvl\":3,\"price\":120}]}";
        // The player's saved data: formation 0 in use, formations 0 and 1 bought.
        GlobalData.Load();
        // Written, saved and loaded again, so the state printed next is what came back from the
        // file.
        GlobalData.ApplicationData.FormationID = 0;
        GlobalData.ApplicationData.boughtFormations = new[] { 0, 1 };
        GlobalData.ApplicationDS.Save();
        GlobalData.Load();
        Console.WriteLine($"saved data read back from {System.IO.Path.GetFileName(GlobalData.ApplicationDS.FilePath)}: {State()}");

        var game = new GameObject("Game");
        game.AddComponent<PlayfabManager>();
        game.AddComponent<Currency>();
        game.AddComponent<FormationManager>();
        PlayfabManager pm = PlayfabManager.Instance;
        Console.WriteLine($"before the login answers: IsLoading {pm.IsLoading}");
        // The first IsLoading print runs before any step; the login fields are read only after two
        // steps.
        Host.Steps(2);
        Console.WriteLine($"login: IsLoading {pm.IsLoading}, id {pm.PlayfabId}, name {pm.PlayerName}, level {pm.Player.Level}, {State()}");
        Console.WriteLine("formations from the title data: " + string.Join(" ", FormationManager.Instance.PlayfabFormationsData.Select(f => $"[id {f.id} lvl {f.reqLvl} price {f.price}]")));

        // One sprite per formation ID, formation00 to formation04, matching the five formations in
        // the title data.
        for (int i = 0; i <= 4; i++)
            Host.RegisterSprite("Formations/formation0" + i);
        WindowManager wm = BuildWindows();
        Host.Step();
        WindowDetail window = wm.OpenWindow(WindowID.TestWnd, null);
        Host.Step();
        var board = window.RootGameObject.GetComponentInChildren<FormationDisplayController>();
        GameObject popup = board.LoadingPopup;
        Show("the board", board);

        // Click uses its id as an index into _displayedEntries, so it names a formation id only
        // while entries are listed in id order 0 to 4.
        Click(board, 1, e => e.SelectButton, "select formation 1 (bought)");
        Console.WriteLine($"  sent: {Sent()}; errors logged: {Host.Logs.Count(l => l.type == LogType.Error)}");

        // Refusal is switched on only around the calls meant to fail, and cleared before the next
        // click so later calls are answered.
        PlayFabStandIn.RefuseCloudScript = true;
        Click(board, 2, e => e.BuyButton, "buy formation 2 (80 coins), the server refuses", popup);
        Console.WriteLine("  logged: " + Host.Logs.Last(l => l.type == LogType.Error).message);
        PlayFabStandIn.RefuseCloudScript = false;
        Click(board, 2, e => e.BuyButton, "buy formation 2 (80 coins)", popup);
        PlayFabStandIn.RefuseCloudScript = true;
        Click(board, 2, e => e.SelectButton, "select formation 2 (just bought), the server refuses");
        Console.WriteLine($"  sent: {Sent()}; logged: {Host.Logs.Last(l => l.type == LogType.Error).message}");
        PlayFabStandIn.RefuseCloudScript = false;

        Click(board, 4, e => e.BuyButton, "buy formation 4 (120 coins) with 20 coins", popup);
        // The buy with too few coins should open the shop. The prints check the shop's tab context
        // and that it is the formations window's only child. They also check that it sits right
        // after that window among siblings, which draws it on top.
        WindowDetail shop = wm.GetOpenedWindow(WindowID.ShopWindow);
        Console.WriteLine($"  shop open: {shop != null}, tab {((ShopWindowController)shop.WindowController).ContextObj}, "
            + $"child of the formations window: {window.WindowController.ChildCount() == 1 && window.WindowController.GetChildAt(0).Context == shop.WindowController}, "
            + $"drawn above it: {shop.WindowRectTransform.GetSiblingIndex() == window.WindowRectTransform.GetSiblingIndex() + 1}");
        Console.WriteLine("  analytics: " + FirebaseAnalytics.Logged.Last());
    }

    private static WindowManager BuildWindows()
    {
        // The formations window: a board that lists one entry per formation, and a loading popup.
        GameObject entry = Host.CreatePrefab("FormationEntry", null, typeof(FormationItemController));
        var item = entry.GetComponent<FormationItemController>();
        item.Image = Host.CreatePrefab("Image", entry.transform, typeof(Image)).GetComponent<Image>();
        item.InUse = Host.CreatePrefab("InUse", entry.transform);
        item.Select = Host.CreatePrefab("Select", entry.transform, typeof(Button));
        item.SelectButton = item.Select.GetComponent<Button>();
        item.Buy = Host.CreatePrefab("Buy", entry.transform, typeof(Button));
        item.BuyButton = item.Buy.GetComponent<Button>();
        item.Price = Host.CreatePrefab("Price", item.Buy.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        item.Locked = Host.CreatePrefab("Locked", entry.transform);
        item.Level = Host.CreatePrefab("Level", item.Locked.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        // All four state objects start hidden, so Show lists only those the board turns on.
        foreach (GameObject state in new[] { item.InUse, item.Select, item.Buy, item.Locked })
            state.SetActive(false);

        GameObject formationsWindow = Host.CreatePrefab("FormationsWindow", null, typeof(RectTransform));
        var board = Host.CreatePrefab("Board", formationsWindow.transform, typeof(FormationDisplayController)).GetComponent<FormationDisplayController>();
        board.EntryPrefab = entry;
        board._displayedEntries = new List<FormationItemController>();
        board.LoadingPopup = Host.CreatePrefab("LoadingPopup", formationsWindow.transform);
        board.LoadingPopup.SetActive(false);
        Host.RegisterPrefab("Windows/FormationsWindow", formationsWindow);
        Host.RegisterPrefab("Windows/ShopWindow", Host.CreatePrefab("ShopWindow", null, typeof(RectTransform), typeof(ShopWindowController)));

        var wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        // Links name only the prefab, while the prefabs are registered under Windows/. Both
        // windows use LoadAndDestroy, and TestWnd opens the formations prefab.
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.TestWnd, PathToPrefab = "FormationsWindow", Preload = WindowPreloadSetting.LoadAndDestroy });
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.ShopWindow, PathToPrefab = "ShopWindow", Preload = WindowPreloadSetting.LoadAndDestroy });
        return wm;
    }

    private static void Click(FormationDisplayController board, int id, Func<FormationItemController, Button> button, string what, GameObject popup = null)
    {
        // popup uses Unity's object-to-bool test, so the popup part is left out when none is
        // passed. Its state is printed right after the click and again after two steps, showing it
        // both before and after the answer.
        Console.WriteLine($"{what}: clicked {Host.Click(button(board._displayedEntries[id]))}" + (popup ? $", loading popup {(popup.activeSelf ? "shown" : "hidden")}" : ""));
        Host.Steps(2);
        if (popup)
            Console.WriteLine($"  loading popup after the answer: {(popup.activeSelf ? "shown" : "hidden")}");
        Show(null, board);
    }

    private static void Show(string title, FormationDisplayController board)
    {
        if (title != null)
            Console.WriteLine(title + ":");
        foreach (FormationItemController e in board._displayedEntries)
        {
            string state = string.Join("+", new[] { (e.InUse, "InUse"), (e.Select, "Select"), (e.Buy, "Buy"), (e.Locked, $"Locked (level {e.Level.text})") }
                .Where(s => s.Item1.activeSelf).Select(s => s.Item2));
            Console.WriteLine($"  {e.Image.sprite?.name}: price {e.Price.text}, {state}");
        }
        Console.WriteLine("  " + State());
    }

    /// <summary>
    /// Reads the last recorded CloudScript call and prints its parameters as JSON; Last() throws if
    /// no call was made yet.
    /// </summary>
    private static string Sent() =>
        PlayFabStandIn.CloudScriptCalls.Last().FunctionName + " " + Newtonsoft.Json.JsonConvert.SerializeObject(PlayFabStandIn.CloudScriptCalls.Last().FunctionParameter);

    /// <summary>
    /// The coins part appears only once a Currency instance exists, so the print made before the
    /// Game object is built shows just the saved formation fields.
    /// </summary>
    private static string State() =>
        (Currency.Instance ? $"coins {Currency.Instance.Coins}, " : "") + $"FormationID {GlobalData.ApplicationData.FormationID}, boughtFormations [{string.Join(",", GlobalData.ApplicationData.boughtFormations)}]";
}
