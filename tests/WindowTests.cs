/*
 * Exercises the window manager and the behaviours around it against window prefabs built in code.
 * It covers open and close event order, pooling of stored windows, focus and sibling order for
 * parent and child windows, and occlusion of the view behind. It also covers DOTween and Animator
 * animation segments, the currency overlay, the shop and update buttons, and waits scaled by
 * window time. The constructor registers five windows, each under "Windows/" plus its id with its
 * own preload and occlusion setting. It also records every manager event, and every close result
 * reported to the test's open buttons, into lists the tests compare against.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Core.View.Screen;
using Assets.Scripts.Core.View.Window;
using Assets.Scripts.Data;
using Assets.Scripts.Timers;
using Assets.Scripts.WindowsV2;
using Assets.Scripts.WindowsV2.ShopWindow;
using DorlaVia.Server.Playfab;
using DorlaVia.Timer;
using DorlaVia.View;
using DorlaVia.View.Behaviour;
using DorlaVia.View.Window.Animation;
using DorlaVia.View.Window.Animation.DOTween;
using DorlaVia.View.Window.Behaviour;
using Firebase.Analytics;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Assets.ExternalAssets.DorlaVia.View.Window.WindowID;
using static Assets.ExternalAssets.DorlaVia.View.Window.WindowOccludingView;
using static Assets.ExternalAssets.DorlaVia.View.Window.WindowPreloadSetting;
using State = Assets.ExternalAssets.DorlaVia.View.Window.WindowDetail.WindowState;

public class WindowTests : EngineTest
{
    /// <summary>
    /// Records each show and hide with the parent's object name, so a test can check that both
    /// arrive and in which order.
    /// </summary>
    public class ViewProbe : AWindowBehaviour
    {
        public List<string> Calls = new List<string>();
        protected override void OnShowView(BaseParentViewBehaviour p) => Calls.Add("show " + p.name);
        protected override void OnHideView(BaseParentViewBehaviour p) => Calls.Add("hide " + p.name);
    }

    readonly WindowManager wm;
    Animator glow;
    /// <summary>
    /// events holds "Kind WindowId" per manager signal, with nothing after the space when the
    /// signal carries no window detail. closed holds "WindowId result" from close events of buttons
    /// made by OpenButton.
    /// </summary>
    readonly List<string> events = new List<string>(), closed = new List<string>();

    public WindowTests()
    {
        // The click clip is named "click" so tests can find it in SoundManager.Played.
        new GameObject("Game", typeof(Game), typeof(PlayfabManager), typeof(TimerManager)).AddComponent<SoundModel>().ButtonClick = new AudioClip { name = "click" };
        wm = new GameObject("WM").AddComponent<WindowManager>();
        // TestWnd is preloaded and never occludes. Credits is stored and occludes once opened,
        // with segments from Animated. PlayerUpgradeWindow, a trade controller, is stored and
        // occludes from opening, with a diamond overlay and the piggy. Shop and UpdateVersion are
        // loaded per open and destroyed on close.
        var plain = Window<DefaultWindowController>(TestWnd, Preload, Never).transform;
        // The probe starts inactive, yet ViewBehavioursFollowTheWindow still expects both of its
        // calls.
        Host.CreatePrefab("Probe", plain, typeof(ViewProbe)).SetActive(false);
        var single = Child<SingleButtonViewBehaviour>(plain, typeof(Button));
        // Child only adds components, so the button reference is wired by hand.
        single.Button = single.GetComponent<Button>();
        Animated(Window<DefaultWindowController>(CreditsWindow, LoadAndStore, SinceOpened).transform);
        var trade = Window<TradeWindowController>(PlayerUpgradeWindow, LoadAndStore, SinceOpening);
        trade.OverlayCurrencies = new[] { CurrencyID.Diamonds };
        trade.ShowPiggy = true;
        Window<ShopWindowController>(ShopWindow, LoadAndDestroy, Never);
        var update = Window<UpdateVersionWindowControllerV2>(UpdateVersionWindow, LoadAndDestroy, Never);
        update.UpdateAppButton = Child<Button>(update.transform);
        wm.OnWindowEventSignal.AddListener((e, d) => events.Add(e + " " + d?.WindowId));
        // One frame lets the manager start and preload TestWnd, which the pooling test then finds
        // under MainUI.
        Host.Step();
    }

    T Window<T>(WindowID id, WindowPreloadSetting preload, WindowOccludingView occludes) where T : ABaseWindowController
    {
        // The object is named by the id, so instances appear as e.g. "TestWnd(Clone)".
        var prefab = Host.CreatePrefab(id.ToString(), null, typeof(RectTransform), typeof(T));
        Host.RegisterPrefab("Windows/" + id, prefab);
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = id, PathToPrefab = id.ToString(), Preload = preload });
        // Set on the prefab so every instance inherits it.
        prefab.GetComponent<T>().WindowOccludesView = occludes;
        return prefab.GetComponent<T>();
    }

    static T Child<T>(Transform parent, params System.Type[] more) where T : Component =>
        Host.CreatePrefab(typeof(T).Name, parent, more.Append(typeof(T)).ToArray()).GetComponent<T>();

    // Segments: scale and group fade 1 s, image fade 1.5 s, an Animator bridge (its controller has no "isOpen" unless a test gives it).
    void Animated(Transform root)
    {
        root.gameObject.AddComponent<CanvasGroup>();
        var bridge = Child<WindowAnimationBridge>(root, typeof(Animator));
        // Kept in glow so a test can give the controller its parameters before the window opens.
        glow = bridge.Animator = bridge.GetComponent<Animator>();
        var alpha = ScriptableObject.CreateInstance<DOTweenGraphicAlphaAnimation>();
        // The longest segment at 1.5 s sets when this window's tweens end, which is why tests wait
        // 1.6 s.
        alpha.OpenAnimDuration = alpha.CloseAnimDuration = 1.5f;
        AWindowAnimationSegment Segment(Component target, ADOTweenAnimation animation)
        {
            var segment = Child<WindowDOTweenSegment>(root);
            segment.AnimationTarget = target.gameObject;
            segment.DOTweenAnimation = animation;
            return segment;
        }
        // Four segments: scale and canvas-group fade on the root, the alpha tween on a new Image
        // child, and the Animator bridge last.
        root.gameObject.AddComponent<WindowAnimationController>().AnimationSegments = new[] { Segment(root, ScriptableObject.CreateInstance<DOTweenScaleAnimation>()),
            Segment(root, ScriptableObject.CreateInstance<DOTweenCanvasGroupAnimation>()), Segment(Child<Image>(root), alpha), bridge };
    }

    Button OpenButton(WindowID id)
    {
        var open = new GameObject("Open", typeof(Button)).AddComponent<OpenWindowButton>();
        open.WindowID = id;
        // A fresh event per button; its listener records the close result the window reports back.
        open.ClosedWindow = new MyCloseEvent();
        open.ClosedWindow.AddListener((d, r) => closed.Add(d.WindowId + " " + r));
        return open.GetComponent<Button>();
    }

    [Fact]
    public void ButtonOpensWindowAndGetsTheCloseResult()
    {
        Assert.True(Host.Click(OpenButton(TestWnd)));
        var window = wm.GetOpenedWindow(TestWnd);
        Assert.Equal("click", SoundManager.Played.Single().name);
        // Opened windows are parented under MainUI.
        Assert.Same(wm.MainUI, window.WindowRectTransform.parent);
        Assert.True(wm.CloseWindow(TestWnd, "ok"));
        Assert.Equal(new[] { "TestWnd ok" }, closed);
        // Events run Opening, Open, Closing, Closed, then AllClosed once the last window is gone.
        // AllClosed carries no detail, hence the trailing space.
        Assert.Equal(new[] { "Opening TestWnd", "Open TestWnd", "Closing TestWnd", "Closed TestWnd", "AllClosed " }, events);
        // Closing an already closed detail returns false and logs an Error; the base class rejects
        // only Exception logs, so the test passes.
        Assert.False(wm.CloseWindow(window, "again"));
        Assert.Equal(LogType.Error, Host.Logs.Last().type);
    }

    [Fact]
    public void StoredWindowsArePooledOthersDestroyed()
    {
        // The preloaded instance is inactive, hence the includeInactive flag.
        var preloaded = wm.MainUI.GetComponentInChildren<DefaultWindowController>(true);
        var first = wm.OpenWindow(TestWnd, null);
        Assert.Same(preloaded, first.WindowController);
        // A second open while the first is still open cannot take the pooled instance and builds a
        // new one.
        var extra = wm.OpenWindow(TestWnd, null);
        Assert.NotSame(preloaded, extra.WindowController);
        var trade = wm.OpenWindow(PlayerUpgradeWindow, null);
        var shop = wm.OpenWindow(ShopWindow, null);
        var (shopObject, extraObject) = (shop.RootGameObject, extra.RootGameObject);
        wm.CloseAllWindows();
        Host.Step();
        // The first TestWnd and the stored trade window pool. The extra TestWnd and the
        // destroy-on-close shop end Closed, and after the frame their destroyed objects compare
        // equal to null.
        Assert.Equal(new[] { State.Pooled, State.Closed, State.Pooled, State.Closed }, new[] { first.State, extra.State, trade.State, shop.State });
        Assert.False(preloaded.gameObject.activeSelf);
        Assert.True(shopObject == null && extraObject == null);
        // Reopening hands back the same detail objects.
        Assert.Same(first, wm.OpenWindow(TestWnd, null));
        Assert.Same(trade, wm.OpenWindow(PlayerUpgradeWindow, null));
    }

    [Fact]
    public void FocusIsTopmostChildAboveParent()
    {
        var parent = wm.OpenWindow(TestWnd, null);
        var top = wm.OpenWindow(ShopWindow, null);
        var child = wm.OpenWindow(PlayerUpgradeWindow, parent);
        // A child is placed directly above its parent in sibling order, not at the top.
        Assert.Equal(parent.WindowRectTransform.GetSiblingIndex() + 1, child.WindowRectTransform.GetSiblingIndex());
        // Focus follows the topmost window: the shop opened last keeps it over the child placed
        // beneath it.
        Assert.Equal(new[] { false, true, false }, new[] { parent.HasFocus, top.HasFocus, child.WindowController.HasFocus });
        wm.CloseWindow(top);
        // With the shop closed the child is topmost and takes focus.
        Assert.True(child.HasFocus);
        var second = wm.OpenWindow(ShopWindow, parent);
        // A second child of the same parent goes above the first child.
        Assert.Equal(child.WindowRectTransform.GetSiblingIndex() + 1, second.WindowRectTransform.GetSiblingIndex());
        Assert.True(second.HasFocus);
        wm.CloseAllWindows();
        // With no window open there is no focused detail.
        Assert.Null(wm.FocusWindowDetail);
    }

    [Fact]
    public void OcclusionFollowsEachWindowSetting()
    {
        var anim = wm.OpenWindow(CreditsWindow, null);
        // SinceOpened: the credits window occludes only after its opening animation, whose longest
        // segment lasts 1.5 s.
        Assert.False(wm.ViewOccludedByWindow);
        Host.RunFor(1.6f);
        Assert.True(wm.ViewOccludedByWindow);
        // While the view is occluded, the bottom bar's canvas is off.
        Assert.False(wm.BottomUI.GetComponent<Canvas>().enabled);
        var never = wm.OpenWindow(TestWnd, null);
        // A Never window on top does not mark the window below as occluded.
        Assert.False(anim.WindowController.IsOccluded);
        var trade = wm.OpenWindow(PlayerUpgradeWindow, null);
        // SinceOpening occludes from the moment of opening and marks every window below it.
        Assert.True(anim.WindowController.IsOccluded && never.WindowController.IsOccluded);
        wm.CloseWindow(trade);
        wm.CloseWindow(anim);
        // With both occluding windows closed nothing is occluded and the bottom canvas is back on.
        Assert.False(wm.ViewOccludedByWindow || never.WindowController.IsOccluded);
        Assert.True(wm.BottomUI.GetComponent<Canvas>().enabled);
    }

    [Fact]
    public void PreloadAfterAnOpenKeepsTheStoredWindow()
    {
        // A second manager with start-up preloading off, sharing the first manager's prefab links.
        var lazy = new GameObject("Lazy").AddComponent<WindowManager>();
        (lazy.PreloadWindowsOnStart, lazy.WindowPrefabLinks) = (false, wm.WindowPrefabLinks);
        Host.Step();
        var first = lazy.OpenWindow(TestWnd, null);
        lazy.PreloadWindows();
        // Preloading while the window is open must not take the stored slot: closing still pools
        // the opened instance, and the next open returns it.
        lazy.CloseWindow(first);
        Assert.Same(first, lazy.OpenWindow(TestWnd, null));
    }

    [Fact]
    public void AnimationCallbacksChainAndLateOpenIsDropped()
    {
        var prefab = Host.CreatePrefab("Anim");
        // The only segment is a bridge whose Animator lacks "isOpen"; the open below completes
        // within the stepped frames without any clip event.
        prefab.AddComponent<WindowAnimationController>().AnimationSegments = new[] { Child<WindowAnimationBridge>(prefab.transform, typeof(Animator)) };
        var anim = Object.Instantiate(prefab).GetComponent<WindowAnimationController>();
        var bridge = anim.GetComponentInChildren<WindowAnimationBridge>();
        var (clip, calls) = (bridge.GetComponent<Animator>(), new List<string>());
        // An open started from inside the open callback runs and reports "reopen".
        anim.StartOpenAnimation(() => anim.StartOpenAnimation(() => calls.Add("reopen")));
        Host.Steps(8);
        // Opening an already opened controller drops the callback, so "late" never appears.
        anim.StartOpenAnimation(() => calls.Add("late"));
        anim.StartCloseAnimation(null);
        Host.Steps(4);
        (bridge.Animator = clip).SetParameters("isOpen", "skipAnim");
        anim.StartCloseAnimation(() => anim.StartCloseAnimation(() => calls.Add("reclose")));
        clip.FireEvent("OnCloseAnimationFinished");
        clip.FireEvent("OnCloseAnimationFinished");
        Assert.Equal(new[] { "reopen", "reclose" }, calls);
        // With both chains done, the controller is neither open nor animating.
        Assert.False(anim.IsOpened || anim.Animating);
    }

    [Fact]
    public void BarsHiddenWhileLoadingUntilFirstScreen()
    {
        Host.Steps(2);
        // Two frames finish loading, but the top and bottom bars stay hidden until a screen is
        // shown.
        Assert.False(PlayfabManager.Instance.IsLoading || wm.TopUI.gameObject.activeSelf || wm.BottomUI.gameObject.activeSelf);
        Game.ScreenMgr.ChangeScreen(ScreenIDs.MENU_SCREEN);
        Assert.True(wm.TopUI.gameObject.activeSelf && wm.BottomUI.gameObject.activeSelf);
    }

    [Fact]
    public void AnimatedWindowWaitsForEverySegmentAndTheClipEnd()
    {
        // With these parameters the bridge waits for the clip's events.
        glow.SetParameters("isOpen", "skipAnim");
        var window = wm.OpenWindow(CreditsWindow, null);
        var root = window.RootGameObject;
        var group = root.GetComponent<CanvasGroup>();
        var image = root.GetComponentInChildren<Image>();
        var clip = root.GetComponentInChildren<Animator>();
        // A close during the opening animation is refused.
        Assert.False(wm.CloseWindow(window));
        Host.RunFor(0.5f);
        // FinishAnimation jumps every segment to its end: scale, group alpha and image alpha are
        // each 1, summing to 3.
        root.GetComponent<WindowAnimationController>().FinishAnimation();
        Assert.Equal(State.Opened, window.State);
        Assert.Equal(3f, group.alpha + root.transform.localScale.x + image.color.a, 3);
        wm.CloseWindow(window);
        // After 1.1 s the 1 s scale and group tweens are at 0, while the 1.5 s image fade is still
        // partway.
        Host.RunFor(1.1f);
        Assert.Equal(0f, group.alpha + root.transform.localScale.x, 3);
        Assert.InRange(image.color.a, 0.01f, 0.5f);
        clip.FireEvent("OnCloseAnimationFinished");
        // The clip's end alone does not finish the close while the image tween runs.
        Assert.Equal(State.Closing, window.State);
        Host.RunFor(0.5f);
        // Another 0.5 s ends the image fade, and the stored window pools.
        Assert.Equal(State.Pooled, window.State);
        wm.OpenWindow(CreditsWindow, null);
        Host.RunFor(1.6f);
        // After 1.6 s every tween is done, but the window stays Opening until the clip's open
        // event; it needs both, in either order.
        Assert.Equal((State.Opening, true), (window.State, clip.GetBool("isOpen")));
        clip.FireEvent("OnOpenAnimationFinished");
        Assert.Equal(State.Opened, window.State);
        wm.CloseWindow(window);
        Host.RunFor(1.6f);
        // Closing likewise waits for the clip's end after the tweens.
        Assert.Equal(State.Closing, window.State);
        clip.FireEvent("OnCloseAnimationFinished");
        Assert.Equal(State.Pooled, window.State);
    }

    [Fact]
    public void ShopButtonPicksTabByFreeOfferTimer()
    {
        var button = OpenButton(ShopWindow);
        // The screen name ends up in the shop_screen_show analytics event.
        Game.ScreenMgr.ChangeScreen("Album");
        // While this 5 s timer runs, the button opens the Offers tab; after 6 s, with the timer
        // over, it opens Coins.
        TimerManager.Instance.tm.StartTimer(FreeOfferTimerController.FreeOfferTimerID, 5);
        var tabs = new List<ShopWindowController.Tab>();
        for (int i = 0; i < 2; i++)
        {
            Host.Click(button);
            var shop = wm.GetOpenedWindow(ShopWindow);
            tabs.Add((ShopWindowController.Tab)((ShopWindowController)shop.WindowController).ContextObj);
            Assert.Equal($"shop_screen_show tab={tabs.Last()} screen=Album", FirebaseAnalytics.Logged.Last());
            wm.CloseWindow(shop);
            Host.RunFor(6f);
        }
        Assert.Equal(new[] { ShopWindowController.Tab.Offers, ShopWindowController.Tab.Coins }, tabs);
        Assert.Empty(closed);
    }

    [Fact]
    public void ViewBehavioursFollowTheWindow()
    {
        var window = wm.OpenWindow(TestWnd, null);
        wm.CloseWindow(window);
        // One open and close give exactly one show and one hide, named after the clone.
        Assert.Equal(new[] { "show TestWnd(Clone)", "hide TestWnd(Clone)" }, window.RootGameObject.GetComponentInChildren<ViewProbe>(true).Calls);
        var single = window.RootGameObject.GetComponentInChildren<SingleButtonViewBehaviour>(true);
        wm.OpenWindow(TestWnd, null);
        int clicks = 0;
        single.OnClickEvent = () => clicks++;
        single.Button.onClick.Invoke();
        // A disabled SingleButtonViewBehaviour ignores its button, so only the first invoke
        // counts.
        single.enabled = false;
        single.Button.onClick.Invoke();
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void WaitForSecondsWindowUsesWindowTimeScale()
    {
        var controller = wm.OpenWindow(TestWnd, null).WindowController;
        // At scale 0 no window time passes, so a 1 s wait is still pending after 2 s of real time.
        controller.WindowTimeScale = 0f;
        var wait = new WaitForSecondsWindow(controller, 1f);
        Host.RunFor(2f);
        Assert.True(wait.keepWaiting);
        controller.WindowTimeScale = 4f;
        // At scale 4, 0.3 s counts as 1.2 s of window time, past the 1 s wait.
        Host.RunFor(0.3f);
        Assert.False(wait.keepWaiting);
    }

    [Fact]
    public void FocusedOpenedWindowSetsCurrencyOverlay()
    {
        var ext = Game.WindowExt;
        var trade = wm.OpenWindow(PlayerUpgradeWindow, null);
        // The focused, opened trade window sets its overlay currencies and shows the piggy.
        Assert.Equal(new[] { CurrencyID.Diamonds }, ext.CurrentOverlayCurrencies);
        Assert.True(ext.PiggyShown);
        wm.OpenWindow(TestWnd, null);
        ext.SetWindowCurrencies(null);
        // Closing TestWnd gives focus back to the trade window, which sets Diamonds again over the
        // null set by hand.
        wm.CloseWindow(TestWnd);
        Assert.Equal(new[] { CurrencyID.Diamonds }, ext.CurrentOverlayCurrencies);
        wm.OpenWindow(TestWnd, null);
        ext.SetWindowCurrencies(null);
        // Closing the trade while TestWnd holds focus leaves the overlay untouched, so the null
        // stays.
        wm.CloseWindow(trade);
        Assert.Null(ext.CurrentOverlayCurrencies);
    }

    [Fact]
    public void UpdateVersionButtonOpensTheDevicesStoreLink()
    {
        var c = (UpdateVersionWindowControllerV2)wm.OpenWindow(UpdateVersionWindow, null).WindowController;
        c.IOSLink = "itms-apps://i";
        // The link depends on Host.Platform at click time: IOSLink on iPhone, AndroidLink on
        // Android.
        Host.Platform = RuntimePlatform.IPhonePlayer;
        c.UpdateAppButton.onClick.Invoke();
        c.AndroidLink = "https://a";
        Host.Platform = RuntimePlatform.Android;
        c.UpdateAppButton.onClick.Invoke();
        Assert.Equal(new[] { "itms-apps://i", "https://a" }, Host.OpenedUrls);
    }

    [Fact]
    public void UpdateVersionButtonWorksOnlyWhileShown()
    {
        var window = wm.OpenWindow(UpdateVersionWindow, null);
        var button = window.RootGameObject.GetComponentInChildren<Button>();
        button.onClick.Invoke();
        Assert.Equal("click", SoundManager.Played.Single().name);
        Assert.Equal("AppUpdateReward", PlayFabStandIn.CloudScriptCalls.Single().FunctionName);
        Assert.StartsWith("market://", Host.OpenedUrls.Single());
        wm.CloseWindow(window);
        // After the close the button does nothing, so no second URL opens.
        button.onClick.Invoke();
        Assert.Single(Host.OpenedUrls);
    }
}
