/*
 * Exercises WindowManager from start to finish: it registers window prefabs with different preload
 * settings, opens them from OpenWindowButton clicks and direct calls, and prints window state,
 * focus, occlusion and MainUI child order after each action. Window registers each prefab under
 * Windows/<name> and links it in wm, and every later open depends on that. The Credits window's
 * WindowAnimationController holds three DOTween segments and an Animator bridge, so its open and
 * close finish only as time runs and ClipEnds fires the Glow clip's events. Name, Bars and
 * Children turn the shared state into text.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Core.View.Screen;
using Assets.Scripts.Core.View.Window;
using Assets.Scripts.Data;
using Assets.Scripts.Graphic;
using Assets.Scripts.Timers;
using Assets.Scripts.WindowsV2;
using Assets.Scripts.WindowsV2.ShopWindow;
using DorlaVia.Server.Playfab;
using DorlaVia.Timer;
using DorlaVia.View;
using DorlaVia.View.Window.Animation;
using DorlaVia.View.Window.Animation.DOTween;
using Firebase.Analytics;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scene windows: WindowManager opens, pools, focuses, occludes, animates and closes windows from buttons; shop and update windows.</summary>
public static class WindowsScene
{
    /// <summary>
    /// Created in Run before the first Window call, because Window adds its prefab links to it.
    /// </summary>
    static WindowManager wm;

    public static void Run()
    {
        // The device id is the same string the account is registered with as customId.
        Host.DeviceId = "mara-phone";
        PlayFabStandIn.AddPlayer("A1", "Mara", customId: "mara-phone");
        var game = new GameObject("Game");
        game.AddComponent<Game>();
        game.AddComponent<PlayfabManager>();
        // The click sound is given a name so the sound printed after a click can be told apart.
        game.AddComponent<SoundModel>().ButtonClick = new AudioClip { name = "ButtonClick" };
        // The timer core is kept for the free-offer timer started near the end of Run.
        TimerManagerCore timers = game.AddComponent<TimerManager>().tm;

        // The window prefabs and the WindowManager's links (Resources "Windows/<name>").
        wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        // Credits uses Preload, so the first Children line can list it; Credits() sets up its
        // animation and views on the prefab before any instance exists.
        Credits(Window<DefaultWindowController>(WindowID.CreditsWindow, "Credits", WindowPreloadSetting.Preload));
        // These fields are set on the prefab itself, so every trade instance loaded from it has
        // the overlay currencies, the piggy flag and SinceOpening occlusion.
        var trade = Window<TradeWindowController>(WindowID.PlayerUpgradeWindow, "CardTrade", WindowPreloadSetting.LoadAndStore);
        trade.OverlayCurrencies = new[] { CurrencyID.Coins, CurrencyID.Diamonds };
        trade.ShowPiggy = true;
        trade.WindowOccludesView = WindowOccludingView.SinceOpening;
        Window<ShopWindowController>(WindowID.ShopWindow, "Shop", WindowPreloadSetting.LoadAndDestroy);
        var update = Window<UpdateVersionWindowControllerV2>(WindowID.UpdateVersionWindow, "UpdateVersion", WindowPreloadSetting.LoadAndDestroy);
        update.UpdateAppButton = Host.CreatePrefab("Update", update.transform, typeof(Button)).GetComponent<Button>();
        // Prints every window event the manager signals, with an empty name when the event carries
        // no detail.
        wm.OnWindowEventSignal.AddListener((e, d) => Console.WriteLine($"    event {e} {(d == null ? "" : Name(d))}"));
        Button creditsButton = OpenButton("CreditsButton", WindowID.CreditsWindow);
        Button tradeButton = OpenButton("TradeButton", WindowID.PlayerUpgradeWindow);
        Button shopButton = OpenButton("ShopButton", WindowID.ShopWindow);

        // The bars are printed after one frame and again after two more, with the login between
        // them.
        Host.Step();
        Console.WriteLine($"start: {Bars()}; preloaded under MainUI: {Children()}");
        Host.Steps(2);
        Console.WriteLine($"logged in: {Bars()}");
        Game.ScreenMgr.ChangeScreen(ScreenIDs.MENU_SCREEN);
        Console.WriteLine($"first screen {Game.ScreenMgr.CurrentScreenID}: {Bars()}");

        Console.WriteLine("click Credits (Preload, animated: scale + fade segments and an Animator bridge)");
        Host.Click(creditsButton);
        WindowDetail credits = wm.GetOpenedWindow(WindowID.CreditsWindow);
        Console.WriteLine($"  sound {SoundManager.Played.Last().name}; chest button interactable after OnShowView: {credits.RootGameObject.GetComponentInChildren<ChestRewardsDisplay>(true).ChestButton.interactable}");
        // CloseWindow is called while Credits is still opening; its return value and the newest
        // log line are printed.
        Console.WriteLine($"  {Name(credits)}, view occluded {wm.ViewOccludedByWindow}; close now -> {wm.CloseWindow(credits, "early")}: {Host.Logs.Last().message}");
        // Runs at most four 0.15 s slices, 0.6 s in all, and stops once State is Opened. The
        // tweens last 0.4, 0.3 and 0.5 s; the Glow bridge's clip is ended separately by ClipEnds.
        for (int i = 0; i < 4 && credits.State != WindowDetail.WindowState.Opened; i++)
        {
            Host.RunFor(0.15f);
            Console.WriteLine($"  t={Time.time:0.00} scale {credits.WindowRectTransform.localScale.x:0.00} alpha {credits.RootGameObject.GetComponent<CanvasGroup>().alpha:0.00} "
                + $"title alpha {credits.RootGameObject.GetComponentInChildren<Image>().color.a:0.00}, Glow isOpen {Glow(credits).GetBool("isOpen")} -> {credits.State}");
        }
        ClipEnds(credits, "OnOpenAnimationFinished");
        Console.WriteLine($"  {Name(credits)}; view occluded {wm.ViewOccludedByWindow}");

        Console.WriteLine("click CardTrade (LoadAndStore, occludes since opening)");
        Host.Click(tradeButton);
        // OpenedWindows.Last() is the most recently opened window, here the trade window just
        // clicked.
        WindowDetail trade1 = wm.OpenedWindows.Last();
        Console.WriteLine($"  {Name(trade1)}, {Name(credits)}; view occluded {wm.ViewOccludedByWindow}, bottom canvas {wm.BottomUI.GetComponent<Canvas>().enabled}; "
            + $"overlay {string.Join("+", Game.WindowExt.CurrentOverlayCurrencies)} piggy {Game.WindowExt.PiggyShown}");
        Console.WriteLine("click CardTrade again (the stored one is busy)");
        // The first trade instance is still open, and the newest opened window is read again to
        // show the second instance.
        Host.Click(tradeButton);
        WindowDetail trade2 = wm.OpenedWindows.Last();
        Console.WriteLine($"  second instance {Name(trade2)}");

        Console.WriteLine("Credits opens the shop as its child (WindowDetail.ShowShop)");
        // ShowShop opens the shop with the Diamonds tab as context; the MainUI order and focus
        // show where it landed.
        credits.ShowShop(ShopWindowController.Tab.Diamonds);
        Console.WriteLine($"  MainUI order: {Children()}; focus {Name(wm.FocusWindowDetail)}");

        Console.WriteLine("close the second CardTrade with result \"later\" (destroyed), the first (stored) by its controller (pooled)");
        // One instance is closed with a result and the other through its controller, which passes
        // none; the button's ClosedWindow listener prints each result, with null printed as null.
        wm.CloseWindow(trade2, "later");
        trade1.WindowController.CloseWindow();
        Host.Step();
        Console.WriteLine($"  focus {Name(wm.FocusWindowDetail)}; MainUI order: {Children()}");
        Console.WriteLine("CloseAllWindows");
        // Credits has a close animation, so it is still closing right after the call. 0.5 s covers
        // the longest tween (the 0.5 s title fade), and ClipEnds then fires the clip's close
        // event.
        wm.CloseAllWindows();
        Console.WriteLine($"  {Name(credits)} closing, scale {credits.WindowRectTransform.localScale.x:0.00}");
        Host.RunFor(0.5f);
        Console.WriteLine($"  after 0.5 s (tweens done): {Name(credits)}");
        ClipEnds(credits, "OnCloseAnimationFinished");
        Console.WriteLine($"  {Name(credits)} active {credits.RootGameObject.activeSelf}; view occluded {wm.ViewOccludedByWindow}");

        Console.WriteLine("click Credits again: the pooled instance is reused; FinishAnimation ends its tweens and the Glow clip");
        Host.Click(creditsButton);
        Host.Steps(3);
        // FinishAnimation is called three frames into the open, before the tweens would end on
        // their own, so the printed scale is the end pose.
        credits.RootGameObject.GetComponent<WindowAnimationController>().FinishAnimation();
        Console.WriteLine($"  {Name(credits)} scale {credits.WindowRectTransform.localScale.x:0.00}");
        // With the window's time scale at 0 for 1 s and then 2, the 1 s wait needs 0.5 s more of
        // real time, so it ends about 1.5 s real after it started, within the 1.6 s run.
        StartWait(credits);
        var single = credits.RootGameObject.GetComponentInChildren<SingleButtonViewBehaviour>();
        single.OnClickEvent = () => Console.WriteLine("  SingleButtonViewBehaviour.OnClickEvent");
        // Invokes the button's onClick directly instead of through Host.Click, so only the click
        // listeners run.
        single.Button.onClick.Invoke();
        Console.WriteLine("close Credits with result \"done\"");
        // Closing by WindowID instead of by detail; the result reaches the Credits button's
        // ClosedWindow listener.
        wm.CloseWindow(WindowID.CreditsWindow, "done");
        Host.RunFor(0.5f);
        ClipEnds(credits, "OnCloseAnimationFinished");

        Console.WriteLine("shop button with the free-offer timer running, then after it expires");
        // The timer runs 5 s. The loop's increment runs 6 s after each click, so the first click
        // comes while the timer runs and the second after it has expired.
        timers.StartTimer(FreeOfferTimerController.FreeOfferTimerID, 5);
        for (int i = 0; i < 2; i++, Host.RunFor(6f))
        {
            Host.Click(shopButton);
            WindowDetail shop = wm.GetOpenedWindow(WindowID.ShopWindow);
            Console.WriteLine($"  t={Time.time:0} tab {((ShopWindowController)shop.WindowController).ContextObj}; analytics {FirebaseAnalytics.Logged.Last()}");
            wm.CloseWindow(shop);
        }

        Console.WriteLine("update-version window");
        // Opened directly with a null context, without a button.
        WindowDetail updateWindow = wm.OpenWindow(WindowID.UpdateVersionWindow, null);
        Button updateButton = ((UpdateVersionWindowControllerV2)updateWindow.WindowController).UpdateAppButton;
        updateButton.onClick.Invoke();
        Host.Steps(2);
        Console.WriteLine($"  click: sound {SoundManager.Played.Last().name}, cloud script {PlayFabStandIn.CloudScriptCalls.Last().FunctionName} "
            + $"({Host.Logs.Last().message}), opened {Host.OpenedUrls.Last()}");
        wm.CloseWindow(updateWindow);
        // The button is clicked again after its window closed; the printed counts show whether
        // that click still made a cloud script call or opened a URL.
        updateButton.onClick.Invoke();
        Console.WriteLine($"  hidden, click: cloud script calls {PlayFabStandIn.CloudScriptCalls.Count}, urls {Host.OpenedUrls.Count}");
        Host.Step();
        Console.WriteLine($"under MainUI at the end: {Children()}");
    }

    /// <summary>
    /// Credits has one Animator, the Glow bridge's, so this finds the clip whose events ClipEnds
    /// fires.
    /// </summary>
    static Animator Glow(WindowDetail window) => window.RootGameObject.GetComponentInChildren<Animator>();

    // The Glow clip reaches its end: the engine calls the event's method on the scripts of the Animator's object.
    static void ClipEnds(WindowDetail window, string method)
    {
        Console.WriteLine($"  the Glow clip ends (animation event {method})");
        Glow(window).FireEvent(method);
    }

    static T Window<T>(WindowID id, string name, WindowPreloadSetting preload) where T : ABaseWindowController
    {
        // The prefab root has a RectTransform and the controller T; returning the controller lets
        // the caller set up the prefab before it is loaded.
        var prefab = Host.CreatePrefab(name, null, typeof(RectTransform), typeof(T));
        Host.RegisterPrefab("Windows/" + name, prefab);
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = id, PathToPrefab = name, Preload = preload });
        return prefab.GetComponent<T>();
    }

    static Button OpenButton(string name, WindowID id)
    {
        // The Button comes with the new object and OpenWindowButton is added to it; the returned
        // Button is what Host.Click presses.
        var open = new GameObject(name, typeof(Button)).AddComponent<OpenWindowButton>();
        open.WindowID = id;
        open.ClosedWindow = new MyCloseEvent();
        // Prints the closed window and its result each time the window opened by this button
        // closes.
        open.ClosedWindow.AddListener((d, r) => Console.WriteLine($"    {name}.ClosedWindow({Name(d)}, {r ?? "null"})"));
        return open.GetComponent<Button>();
    }

    // A window's own coroutine waits 1 s of its time; the window's time scale is 0 for the first second.
    static void StartWait(WindowDetail window)
    {
        window.WindowController.WindowTimeScale = 0f;
        window.WindowController.StartCoroutine(Wait(window.WindowController));
        Host.RunFor(1f);
        window.WindowController.WindowTimeScale = 2f;
        Host.RunFor(0.6f);
    }

    static IEnumerator Wait(ABaseWindowController controller)
    {
        float start = Time.realtimeSinceStartup;
        yield return new WaitForSecondsWindow(controller, 1f);
        Console.WriteLine($"  WaitForSecondsWindow(1 s) done after {Time.realtimeSinceStartup - start:0.0} s real (scale 0 for 1 s, then 2)");
    }

    // Credits occludes since opened; its root scales and fades, its title fades, its Glow Animator (controller with "isOpen" and
    // "skipAnim") plays open/close clips that end with an event; a chest view and a button view.
    static void Credits(DefaultWindowController controller)
    {
        // Occludes only once opened, unlike the trade window's SinceOpening; Run prints
        // ViewOccludedByWindow both while Credits opens and after ClipEnds.
        controller.WindowOccludesView = WindowOccludingView.SinceOpened;
        var root = controller.gameObject;
        // The CanvasGroup is what the fade segment animates; Run prints its alpha while opening.
        root.AddComponent<CanvasGroup>();
        var title = Host.CreatePrefab("Title", root.transform, typeof(Image));
        var scale = ScriptableObject.CreateInstance<DOTweenScaleAnimation>();
        scale.OpenAnimDuration = scale.CloseAnimDuration = 0.4f;
        var fade = ScriptableObject.CreateInstance<DOTweenCanvasGroupAnimation>();
        fade.OpenAnimDuration = fade.CloseAnimDuration = 0.3f;
        var titleFade = ScriptableObject.CreateInstance<DOTweenGraphicAlphaAnimation>();
        titleFade.OpenAnimDuration = titleFade.CloseAnimDuration = 0.5f;
        var bridge = Host.CreatePrefab("Glow", root.transform, typeof(Animator), typeof(WindowAnimationBridge)).GetComponent<WindowAnimationBridge>();
        bridge.Animator = bridge.GetComponent<Animator>();
        // Gives the Animator the isOpen and skipAnim parameters the bridge sets; Run prints isOpen
        // while the window opens.
        bridge.Animator.SetParameters("isOpen", "skipAnim");
        // The controller holds four segments: scale and fade on the root, the fade on the title,
        // and the Animator bridge, which is itself a segment.
        root.AddComponent<WindowAnimationController>().AnimationSegments = new AWindowAnimationSegment[]
            { Segment(root, root, scale), Segment(root, root, fade), Segment(root, title, titleFade), bridge };
        var chest = Host.CreatePrefab("Chest", root.transform, typeof(Button), typeof(ChestRewardsDisplay));
        chest.GetComponent<ChestRewardsDisplay>().ChestButton = chest.GetComponent<Button>();
        // The chest starts inactive; Run still finds it through GetComponentInChildren(true) and
        // prints whether its button is interactable.
        chest.SetActive(false);
        var close = Host.CreatePrefab("Close", root.transform, typeof(Button), typeof(SingleButtonViewBehaviour));
        close.GetComponent<SingleButtonViewBehaviour>().Button = close.GetComponent<Button>();
    }

    static WindowDOTweenSegment Segment(GameObject root, GameObject target, ADOTweenAnimation animation)
    {
        // Each segment object is named after its animation's type, for example
        // DOTweenScaleAnimation, and sits under the root.
        var segment = Host.CreatePrefab(animation.GetType().Name, root.transform, typeof(WindowDOTweenSegment)).GetComponent<WindowDOTweenSegment>();
        segment.AnimationTarget = target;
        segment.DOTweenAnimation = animation;
        return segment;
    }

    /// <summary>
    /// A detail with no controller left prints id, unique id, state and "destroyed"; a live one
    /// also prints focus and occlusion.
    /// </summary>
    static string Name(WindowDetail d) => d == null ? "none" : d.WindowController == null ? $"{d.WindowId}#{d.UniqueID} {d.State} (destroyed)" :
        $"{d.WindowId}#{d.UniqueID} {d.State}{(d.HasFocus ? " focused" : "")}{(d.WindowController.IsOccluded ? " occluded" : "")}";

    static string Bars() => $"PlayFab loading {PlayfabManager.Instance.IsLoading}, TopUI {wm.TopUI.gameObject.activeSelf}, BottomUI {wm.BottomUI.gameObject.activeSelf}";

    /// <summary>
    /// Lists MainUI's direct children in sibling order and marks inactive ones, which shows
    /// preloaded, pooled and child windows.
    /// </summary>
    static string Children() => string.Join(", ", wm.MainUI.Cast<Transform>().Select(t =>
        t.name + (t.gameObject.activeSelf ? "" : " (off)")));
}
