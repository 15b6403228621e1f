/*
 * Keeps the game's UI windows on a MainUI canvas that sits between a BottomUI and a TopUI canvas,
 * each taken from the inspector, found by name or created in Start. Windows are instantiated from
 * Resources prefabs named by WindowPrefabLinks, and the Preload setting of a link decides whether
 * one instance per WindowID is stored in _preloadedWindows and reused, or every instance is
 * destroyed on close. Opening moves a window through Opening to Opened once its controller's
 * opening handler calls back. Closing is allowed only from Opened and goes through Closing to the
 * cleanup that pools or destroys the window. Each state change dispatches OnWindowEventSignal and
 * recomputes focus, which follows the MainUI hierarchy order, and occlusion, which follows the
 * OpenedWindows order.
 */
using DorlaVia.Server.Playfab;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DorlaVia.Utils;
using DorlaVia.ExtensionMethods;
using DorlaVia.EditorUtils.EditorAtributes;
using static Assets.Scripts.Core.Game;
using strange.extensions.signal.impl;
using Assets.ExternalAssets.DorlaVia.View;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Playfab;

namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	public class WindowManager : Singleton<WindowManager>, IWindowManager, IInspectable
	{
		[Header("TopUI")]
		public RectTransform	TopUI;
		public bool				DontDestroyTopUI;

		[Header("MainUI")]
		public RectTransform	MainUI;
		public bool				DontDestroyMainUI;

		[Header("BottomUI")]
		public RectTransform	BottomUI;
		public bool				DontDestroyBottomUI;

		public GameObject		LoadingPopUp;

		[SerializeField]
		WindowDetail			_focusWindowDetail;
		public WindowDetail		FocusWindowDetail
		{
			get { return _focusWindowDetail; }
			private set { _focusWindowDetail = value; }
		}

		/// <summary>
		/// Written through ViewOccludedByWindow, which dispatches OnViewOcclusionChangeSignal only
		/// when the value actually changes.
		/// </summary>
		[Header("Occlusion")]
		[SerializeField, DisableInInspector]
		bool			_viewOccludedByWindow;

		Canvas			_topCanvas;
		CanvasScaler	_topCanvasScaler;
		Canvas			_mainCanvas;
		CanvasScaler	_mainCanvasScaler;
		Canvas			_bottomCanvas;
		CanvasScaler	_bottomCanvasScaler;

		[Header("ViewEvents")]
		[SerializeField, DisableInInspector]
		ViewEventBehaviour _mainLayerViewEvents;

		[SerializeField, DisableInInspector]
		ViewEventBehaviour _rootLayerViewEvents;

		/// <summary>
		/// Windows in the order they were opened, newest last. A window is listed from OpenWindow
		/// until CleanupClosedWindow, so it also counts as opened while Opening and while Closing.
		/// </summary>
		[Space(10f)]
		[DisableInInspector]
		public List<WindowDetail> OpenedWindows = new List<WindowDetail>(4);

		/// <summary>
		/// Prepended to each link's PathToPrefab for Resources.Load, e.g. "Windows/" plus "Shop"
		/// loads "Windows/Shop".
		/// </summary>
		[Header("Window Linking")]
		public string PathToPrefabsPrefix = "Windows/";
		[HideInInspector]
		public List<WindowPrefabLink> WindowPrefabLinks = new List<WindowPrefabLink>();

		/// <summary>
		/// When false, Preload windows are loaded only when PreloadWindows is called or when the
		/// window is first opened.
		/// </summary>
		public bool PreloadWindowsOnStart = true;
		/// <summary>
		/// Disables the BottomUI Canvas component, not its GameObject, while the view is occluded.
		/// </summary>
		public bool HideBottomUIWhenOccluded = true;
		/// <summary>
		/// Set once PreloadWindows has run; later calls return at once.
		/// </summary>
		public bool WindowsPreladDone { get; private set; }

		/// <summary>
		/// At most one stored instance per WindowID. Closing a stored instance disables it and marks
		/// it Pooled instead of destroying it; other instances of that WindowID are destroyed.
		/// </summary>
		readonly Dictionary<WindowID, WindowDetail> _preloadedWindows = new Dictionary<WindowID, WindowDetail>();

		protected WindowManager()
		{

		}

		public ViewEventBehaviour RootViewEventBehaviour
		{
			get { return _rootLayerViewEvents; }
		}

		private Signal<WindowEventType, WindowDetail> _windowEventSignal = new Signal<WindowEventType, WindowDetail>();

		private Signal<bool> _onViewOcclusionChangeSignal = new Signal<bool>();

		public bool ViewOccludedByWindow
		{
			get
			{
				return _viewOccludedByWindow;
			}
			private set
			{
				if (_viewOccludedByWindow != value) {
					_viewOccludedByWindow = value;
					this.OnViewOcclusionChangeSignal.Dispatch (_viewOccludedByWindow);
				}
			}
		}

		public Signal<WindowEventType, WindowDetail> OnWindowEventSignal
		{
			get
			{
				return _windowEventSignal;
			}
		}
		public Signal<bool> OnViewOcclusionChangeSignal
		{
			get
			{
				return _onViewOcclusionChangeSignal;
			}
		}

		/// <summary>
		/// InitMainUI must run before the root view events subscribe, because it assigns
		/// _mainLayerViewEvents. While PlayfabManager is still loading, the top and bottom layers
		/// stay hidden until the first screen change.
		/// </summary>
		void Start()
		{
			InitBottomUI();
			InitMainUI();
			InitTopUI();

			//subscribe for root layer change
			_rootLayerViewEvents = this.GetOrAddComponent<ViewEventBehaviour>();
			_rootLayerViewEvents.AddChildView(_mainLayerViewEvents);

			if (PreloadWindowsOnStart)
				PreloadWindows();

			if (PlayfabManager.Instance.IsLoading)
			{
				TopUI.gameObject.SetActive(false);
				BottomUI.gameObject.SetActive(false);
				ScreenMgr.OnScreenChangedSignal.AddListener(OnFirstScreenLoaded);
			}
		}

		/// <summary>
		/// Removes itself on its first call, so the top and bottom layers are reshown only once.
		/// </summary>
		void OnFirstScreenLoaded(string screen)
		{
			ScreenMgr.OnScreenChangedSignal.RemoveListener(OnFirstScreenLoaded);
			TopUI.gameObject.SetActive(true);
			BottomUI.gameObject.SetActive(true);
		}


		public void SetWorldCamera(Camera camera)
		{

		}

		/// <summary>
		/// Instantiates the prefab and ties its controller to a new WindowDetail through the
		/// detail's UniqueID. It then places the window under MainUI and leaves it inactive;
		/// callers decide whether it is stored or opened.
		/// </summary>
		WindowDetail LoadWindow(WindowPrefabLink windowPrefabLink)
		{
			var windowObj = GameObject.Instantiate(Resources.Load(PathToPrefabsPrefix + windowPrefabLink.PathToPrefab)) as GameObject;
			var windowRectTransform = windowObj.GetComponent<RectTransform>();

			var windowController = windowRectTransform.GetOrAddComponent<ABaseWindowController, DefaultWindowController>();
			var windowDetail = new WindowDetail(windowPrefabLink.Type, windowObj)
			{
				WindowRectTransform = windowRectTransform
			};
			windowController._windowDetailID = windowDetail.UniqueID;

			windowRectTransform.SetParent(MainUI, true);
			windowRectTransform.localScale = new Vector3(1, 1, 1);
			// A zero sizeDelta makes the rect match its anchors, so with scale and position reset
			// the window's size follows its anchors inside MainUI.
			windowRectTransform.sizeDelta = new Vector2(0, 0);
			windowRectTransform.localPosition = new Vector3(0, 0, 0);

			// The window is initialised once per instance here, not on every open.
			windowController.InitializeWindow();

			windowDetail.RootGameObject.SetActive(false);

			return windowDetail;
		}

		/// <summary>
		/// Uses the first link whose Type matches; returns null when no link has that WindowID.
		/// </summary>
		WindowDetail LoadWindow(WindowID windowID)
		{
			for (int i = 0; i < WindowPrefabLinks.Count; i++)
			{
				if(WindowPrefabLinks[i].Type == windowID)
				{
					return LoadWindow(WindowPrefabLinks[i]);
				}
			}
			return null;
		}

		/// <summary>
		/// Loads an instance and registers it as the stored one for its WindowID. Dictionary.Add
		/// throws on a second entry for the same WindowID, so callers check _preloadedWindows
		/// first.
		/// </summary>
		WindowDetail PreloadWindow(WindowPrefabLink windowPrefabLink)
		{
			var windowDetail = LoadWindow(windowPrefabLink);
			if (windowDetail != null)
			{
				windowDetail.State = WindowDetail.WindowState.Pooled;
				windowDetail.RootGameObject.SetActive(false);
				_preloadedWindows.Add(windowPrefabLink.Type, windowDetail);
			}
			return windowDetail;
		}

		/// <summary>
		/// The first match wins when several links share a WindowID; returns null when none
		/// matches.
		/// </summary>
		WindowPrefabLink GetPrefabLink(WindowID windowID)
		{
			for (int i = 0; i < WindowPrefabLinks.Count; i++)
			{
				if (WindowPrefabLinks[i].Type == windowID)
				{
					return WindowPrefabLinks[i];
				}
			}
			return null;
		}
			
		public void SetLoadingPopUpActive(bool state)
		{
			LoadingPopUp.SetActive (state);
		}

		// static helper method for getting parent window (use from MonoBehaviour.Awake method)
		public static WindowDetail GetParentWindowDetail(GameObject gameObject)
		{
			// Searches this object and its ancestors for the nearest window controller; returns
			// null when the object is not inside a window.
			var parentWindowController = gameObject.GetComponentInParent<ABaseWindowController>();
			if (parentWindowController != null)
			{
				return parentWindowController.GetOpenedWindowDetail();
			}
			return null;
		}

		/// <summary>
		/// Only links set to Preload are loaded here; LoadAndStore windows are stored on their
		/// first open instead.
		/// </summary>
		public void PreloadWindows()
		{
			if(WindowsPreladDone)
				return;

			for(int i = 0; i < WindowPrefabLinks.Count; i++)
			{
				var windowRef = WindowPrefabLinks[i];
				// A window opened before this call is already stored.
				if (windowRef.Preload == WindowPreloadSetting.Preload && !_preloadedWindows.ContainsKey(windowRef.Type))
				{
					PreloadWindow(windowRef);
				}
			}

			WindowsPreladDone = true;

		}

		/// <summary>
		/// Returns the window in the Opening state, or null when the WindowID has no link or no
		/// instance could be loaded. It becomes Opened only when the controller's opening handler
		/// calls OnWindowOpened. Preload and LoadAndStore share the same lookup here, and
		/// LoadAndDestroy always makes a fresh instance.
		/// </summary>
		public WindowDetail OpenWindow(WindowID windowId, WindowDetail parent, object context = null, Action<WindowDetail, object> onClosedCallback = null ,Action<WindowDetail> onOpenedCallback = null)
		{
			var windowRef = GetPrefabLink(windowId);

			if (windowRef == null)
			{
				Debug.LogWarningFormat("WindowManager: Window with ID \"{0}\" was not found! Add window prefab in WindowManager instance.", windowId);
				return null;
			}

			WindowDetail windowDetail;

			switch (windowRef.Preload)
			{
				case WindowPreloadSetting.Preload:
					if (_preloadedWindows.TryGetValue(windowRef.Type, out windowDetail) == false)
					{
						Debug.LogWarningFormat("WindowManager: Window that was supposed to be preloaded is missing. Loading new one");
						windowDetail = PreloadWindow(windowRef);
						if (windowDetail == null)
						{
							Debug.LogWarningFormat("WindowManager: Unable to load window with ID \"{0}\"!", windowId);
							return null;
						}
					}
					// A stored instance that is not Pooled is already in use, so a second,
					// unstored instance is loaded, and CleanupClosedWindow destroys it on close.
					// Example: opening a stored window twice gives the stored instance first and a
					// new one second.
					if (windowDetail.State != WindowDetail.WindowState.Pooled)
					{
						windowDetail = LoadWindow(windowId);
						if (windowDetail == null)
						{
							Debug.LogWarningFormat("WindowManager: Unable to load window with ID \"{0}\"!", windowId);
							return null;
						}
					}
					break;

				case WindowPreloadSetting.LoadAndStore:
					if (_preloadedWindows.TryGetValue(windowRef.Type, out windowDetail) == false)
					{
						Debug.LogWarningFormat("WindowManager: Window has not yet been preloaded. Loading new one");
						windowDetail = PreloadWindow(windowRef);
						if (windowDetail == null)
						{
							Debug.LogWarningFormat("WindowManager: Unable to load window with ID \"{0}\"!", windowId);
							return null;
						}
					}
					if (windowDetail.State != WindowDetail.WindowState.Pooled)
					{
						windowDetail = LoadWindow(windowId);
						if (windowDetail == null)
						{
							Debug.LogWarningFormat("WindowManager: Unable to load window with ID \"{0}\"!", windowId);
							return null;
						}
					}
					break;

				case WindowPreloadSetting.LoadAndDestroy:
					windowDetail = LoadWindow(windowId);
					if (windowDetail == null)
					{
						Debug.LogWarningFormat("WindowManager: Unable to load window with ID \"{0}\"!", windowId);
						return null;
					}
					break;
				// An undefined WindowPreloadSetting value throws rather than leaving windowDetail
				// unassigned.
				default:
					throw new ArgumentOutOfRangeException();
			}

			var windowController = windowDetail.WindowController;
			// WindowWillOpen runs before the object is activated, while PrepareToOpenWindow runs
			// after the window is placed, listed and announced.
			windowController.WindowWillOpen();

			if (windowDetail.RootGameObject.activeSelf == false)
				windowDetail.RootGameObject.SetActive(true);

			// The callbacks are overwritten on each open, so a reused pooled instance does not
			// keep the previous caller's callbacks.
			windowDetail.OnOpened = onOpenedCallback;
			windowDetail.OnClosed = onClosedCallback;

			AddWindowToParent(windowDetail, parent);
			OpenedWindows.Add(windowDetail);

			// The state must be Opening before UpdateFocus runs, because focus only goes to
			// Opening or Opened windows.
			windowDetail.State = WindowDetail.WindowState.Opening;

			_windowEventSignal.Dispatch(WindowEventType.Opening, windowDetail);

			UpdateFocus();
			UpdateOcclusionStates();

			windowController.PrepareToOpenWindow(context);

			// The handler may finish later; OnWindowOpened then marks the window Opened and
			// recomputes occlusion, which matters for SinceOpened windows.
			windowController.WindowOpeningHandler(() => OnWindowOpened(windowDetail));

			return windowDetail;
		}

		/// <summary>
		/// With no children under MainUI it returns without touching ViewOccludedByWindow or the
		/// bottom canvas. IsOccluded is rewritten on every listed window, and a Closing window
		/// never starts occlusion, since no branch matches that state.
		/// </summary>
		void UpdateOcclusionStates()
		{
			if (MainUI.childCount <= 0)
				return;

			var occluded = false;

			// Walks from the newest window back to the oldest; once one window occludes, every
			// older window is marked occluded. Example: A, then B (SinceOpened, still Opening),
			// then C (Never): nothing is occluded. When B reaches Opened, A and the
			// view become occluded, and C stays visible.
			for (int i = OpenedWindows.Count - 1; i >= 0; i--)
			{
				var openedWindow = OpenedWindows[i];
				if (occluded)
					openedWindow.WindowController.IsOccluded = true;
				else
				{
					openedWindow.WindowController.IsOccluded = false;
					if (openedWindow.WindowController.WindowOccludesView == WindowOccludingView.Never)
						continue;

					if (openedWindow.WindowController.WindowOccludesView == WindowOccludingView.SinceOpening)
						occluded = openedWindow.State == WindowDetail.WindowState.Opening	||
						           openedWindow.State == WindowDetail.WindowState.Opened;
					else if (openedWindow.WindowController.WindowOccludesView == WindowOccludingView.SinceOpened)
						occluded = openedWindow.State == WindowDetail.WindowState.Opened;
				}
			}

			ViewOccludedByWindow = occluded;

			if(HideBottomUIWhenOccluded)
				_bottomCanvas.enabled = !occluded;

		}

		/// <summary>
		/// Top-level windows go last under MainUI, above all others. Child windows are registered
		/// as child views of the parent and placed after the parent's subtree in draw order.
		/// </summary>
		void AddWindowToParent(WindowDetail windowDetail, WindowDetail parent)
		{
			windowDetail.WindowRectTransform.SetParent(MainUI, true);

			if (parent == null)
			{
				_mainLayerViewEvents.AddChildView(windowDetail.WindowController);
				windowDetail.WindowRectTransform.SetAsLastSibling();
			}
			else
			{
				var siblingController = parent.WindowController;
				var lastController = siblingController;

				// Follows the last child view down, level by level, to the deepest last
				// descendant. Example: parent P at sibling index 3, its last child C at 4 and C's
				// last child D at 5 leave lastController as D, and the new window gets index 6.
				while ((siblingController = GetLastSiblingController(siblingController)) != null)
				{
					lastController = siblingController;
				}
				// The window is registered after the walk, so it is never its own insertion point.
				parent.WindowController.AddChildView(windowDetail.WindowController);
				// A child window is placed directly above its parent and the parent's earlier child windows.
				windowDetail.WindowRectTransform.SetSiblingIndex(lastController.transform.GetSiblingIndex() + 1);
			}
		}

		/// <summary>
		/// Focus goes to the topmost active child of MainUI whose window is Opening or Opened, and
		/// windows in any other state are passed over. When none qualifies, the focus is cleared.
		/// </summary>
		void UpdateFocus()
		{
			if (MainUI.childCount <= 0)
				return;

			for (int i = MainUI.childCount - 1; i >= 0; i--)
			{
				var child = MainUI.GetChild(i);

				if (!child.gameObject.activeSelf)
					continue;

				var windowController = child.GetComponent<ABaseWindowController>();

				if (windowController == null)
					continue;

				var windowDetail = windowController.GetOpenedWindowDetail();
				if (windowDetail == null)
					continue;

				var state = windowDetail.State;
				var newFocus = state == WindowDetail.WindowState.Opened ||
				               state == WindowDetail.WindowState.Opening;

				if (!newFocus)
					continue;

				// HasFocus is rewritten only when the focus moves to another window.
				if (windowDetail != FocusWindowDetail)
				{
					if (FocusWindowDetail != null)
						FocusWindowDetail.HasFocus = false;

					FocusWindowDetail = windowDetail;
					windowDetail.HasFocus = true;
				}

				return;
			}

			if (FocusWindowDetail != null)
			{
				FocusWindowDetail.HasFocus = false;
				FocusWindowDetail = null;
			}
		}

		/// <summary>
		/// True from OpenWindow until cleanup, so Opening and Closing windows count.
		/// </summary>
		public bool IsWindowOpened(WindowDetail windowDetail)
		{
			return OpenedWindows.Contains(windowDetail);
		}

		public bool IsWindowOpened(WindowID windowID)
		{
			return GetOpenedWindow(windowID) != null;
		}

		/// <summary>
		/// When several instances with this WindowID are open, returns the earliest opened one.
		/// </summary>
		public WindowDetail GetOpenedWindow(WindowID windowID)
		{
			for (int i = 0; i < OpenedWindows.Count; i++)
			{
				var openedWindow = OpenedWindows[i];
				if (openedWindow.WindowId == windowID)
				{
					return openedWindow;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike UpdateFocus, any window state counts here, including Closing; a null array
		/// ignores nothing.
		/// </summary>
		public WindowDetail GetTopWindow(WindowID[] windowsToIgnore)
		{
			for (int i = MainUI.childCount - 1; i >= 0; i--)
			{
				var child = MainUI.GetChild(i);

				if (!child.gameObject.activeSelf)
					continue;

				var windowController = child.GetComponent<ABaseWindowController>();

				if (windowController == null)
					continue;

				var windowDetail = windowController.GetOpenedWindowDetail();
				if (windowDetail == null)
					continue;

				if(windowsToIgnore == null || !windowsToIgnore.Contains(windowDetail.WindowId))
					return windowDetail;
			}

			return null;
		}

		/// <summary>
		/// Closes the earliest opened instance with this WindowID; logs and returns false when none
		/// is open.
		/// </summary>
		public bool CloseWindow(WindowID windowId, object returnValue = null)
		{
			var windowDetail = GetOpenedWindow(windowId);
			if (windowDetail == null)
			{
				Debug.LogError("WindowManager: Can't close window with id '" + windowId + "', not found in open windows.", this);
				return false;
			}
			return CloseWindowInternal(windowDetail, returnValue);
		}

		public bool CloseWindow(WindowDetail window, object returnValue = null)
		{
			if (!IsWindowOpened(window))
			{
				Debug.LogError("WindowManager: Can't close window '" + window + "', not found in open windows.", this);
				return false;
			}
			return CloseWindowInternal(window, returnValue);
		}

		public bool CloseWindowImmediately(WindowID windowId, object returnValue = null)
		{
			var windowDetail = GetOpenedWindow(windowId);
			if (windowDetail == null)
			{
				Debug.LogError("WindowManager: Can't close window with id '" + windowId + "', not found in open windows.", this);
				return false;
			}
			return CloseWindowImmediatelyInternal(windowDetail, returnValue);
		}

		public bool CloseWindowImmediately(WindowDetail window, object returnValue = null)
		{
			if (!IsWindowOpened(window))
			{
				Debug.LogError("WindowManager: Can't close window '" + window + "', not found in open windows.", this);
				return false;
			}
			return CloseWindowImmediatelyInternal(window, returnValue);
		}

		/// <summary>
		/// Refuses windows that are still Opening or already Closing. Returns true once closing has
		/// started, not when cleanup has finished.
		/// </summary>
		bool CloseWindowInternal(WindowDetail windowDetail ,object returnValue = null)
		{
			if (windowDetail.State != WindowDetail.WindowState.Opened)
			{
				Debug.LogErrorFormat(this, "WindowManager: Can't close window '{0}', it is in not in Opened State. Current state: {1}", windowDetail.WindowId, windowDetail.State.ToString());
				return false;
			}

			windowDetail.WindowResult = returnValue;
			windowDetail.State = WindowDetail.WindowState.Closing;

			_windowEventSignal.Dispatch(WindowEventType.Closing, windowDetail);

			UpdateOcclusionStates();

			// Cleanup runs when the controller calls back, which may happen later.
			windowDetail.WindowController.WindowClosingHandler(() => CleanupClosedWindow(windowDetail));

			return true;
		}

		bool CloseWindowImmediatelyInternal(WindowDetail windowDetail, object returnValue = null)
		{
			if (windowDetail.State != WindowDetail.WindowState.Opened)
			{
				Debug.LogErrorFormat(this, "WindowManager: Can't close window '{0}', it is in not in Opened State. Current state: {1}", windowDetail, windowDetail.State.ToString());
				return false;
			}

			windowDetail.WindowResult = returnValue;
			windowDetail.State = WindowDetail.WindowState.Closing;

			_windowEventSignal.Dispatch(WindowEventType.Closing, windowDetail);

			UpdateOcclusionStates();

			// The steps match CloseWindowInternal except that the controller's immediate handler
			// is used.
			windowDetail.WindowController.WindowClosingImmediatelyHandler(() => CleanupClosedWindow(windowDetail));

			return true;
		}

		/// <summary>
		/// Iterates over a copy because cleanup removes entries from OpenedWindows, possibly during
		/// this loop. Windows are closed newest first, and any window not in Opened is logged and
		/// left open.
		/// </summary>
		public void CloseAllWindows()
		{
			var windowsToClose = OpenedWindows.ToList();
			for (int i = windowsToClose.Count - 1; i >= 0; i--)
			{
				CloseWindow(windowsToClose[i]);
			}
		}

		public void CloseAllWindowsImmediately()
		{
			var windowsToClose = OpenedWindows.ToList();
			for (int i = windowsToClose.Count - 1; i >= 0; i--)
			{
				CloseWindowImmediately(windowsToClose[i]);
			}
		}

		/// <summary>
		/// Looks up WindowDetail.UniqueID, the value LoadWindow stores in the controller; returns
		/// null when no opened window has it.
		/// </summary>
		public WindowDetail GetOpenedWindow (int windowUniqueID)
		{
			return OpenedWindows.Find (delegate(WindowDetail openedWindow) {
				return openedWindow.UniqueID == windowUniqueID;
			});
		}

		/// <summary>
		/// Uses the inspector reference if set, otherwise the first GameObject named MainUI,
		/// otherwise a new one with a Canvas. Render mode and scaler settings are written only when
		/// newCanvas comes back true.
		/// </summary>
		void InitMainUI()
		{
			// find or create main UI
			if (MainUI == null)
			{
				var main = GameObject.Find("MainUI");
				if (main == null)
					main = new GameObject("MainUI", typeof(Canvas));

				MainUI = main.transform as RectTransform;
			}
			else
			{
				MainUI.gameObject.name = "MainUI";
			}

			// add view events support for main UI
			_mainLayerViewEvents = MainUI.GetOrAddComponent<ViewEventBehaviour>();

			bool newCanvas;
			_mainCanvas = MainUI.GetOrAddComponent<Canvas>(out newCanvas);
			if(newCanvas){
				_mainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			}

			_mainCanvasScaler = MainUI.GetOrAddComponent<CanvasScaler>(out newCanvas);
			if (newCanvas)
			{
				_mainCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
				_mainCanvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
				// Portrait reference of 1080 by 1920; with Expand, the canvas is never smaller
				// than the reference on either axis.
				_mainCanvasScaler.referenceResolution = new Vector2(1080, 1920);
			}

			if (DontDestroyMainUI)
				GameObject.DontDestroyOnLoad(MainUI);
		}

		/// <summary>
		/// Same find-or-create and canvas setup as InitMainUI, here for BottomUI, whose Canvas
		/// UpdateOcclusionStates toggles.
		/// </summary>
		void InitBottomUI()
		{
			// find or create bottom UI
			if (BottomUI == null)
			{
				var bottom = GameObject.Find("BottomUI");
				if (bottom == null)
					bottom = new GameObject("BottomUI", typeof(Canvas));
				BottomUI = bottom.transform as RectTransform;
			}
			else
			{
				BottomUI.gameObject.name = "BottomUI";
			}

			bool newCanvas;
			_bottomCanvas = BottomUI.GetOrAddComponent<Canvas>(out newCanvas);
			if(newCanvas){
				_bottomCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			}
			_bottomCanvasScaler = BottomUI.GetOrAddComponent<CanvasScaler>(out newCanvas);
			if (newCanvas)
			{
				_bottomCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
				_bottomCanvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
				_bottomCanvasScaler.referenceResolution = new Vector2(1080, 1920);
			}

			if (DontDestroyBottomUI)
				GameObject.DontDestroyOnLoad(BottomUI);
		}

		/// <summary>
		/// Same setup as InitMainUI, here for TopUI and without view events.
		/// </summary>
		void InitTopUI()
		{
			// find or create top UI
			if (TopUI == null)
			{
				var top = GameObject.Find("TopUI");
				if (top == null)
					top = new GameObject("TopUI", typeof(Canvas));
				TopUI = top.transform as RectTransform;
			}
			else
			{
				TopUI.gameObject.name = "TopUI";
			}

			bool newCanvas;
			_topCanvas = TopUI.GetOrAddComponent<Canvas>(out newCanvas);
			if(newCanvas){
				_topCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			}
			_topCanvasScaler = TopUI.GetOrAddComponent<CanvasScaler>(out newCanvas);
			if (newCanvas)
			{
				_topCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
				_topCanvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
				_topCanvasScaler.referenceResolution = new Vector2(1080, 1920);
			}

			if (DontDestroyTopUI)
				GameObject.DontDestroyOnLoad(TopUI);
		}

		void RemoveWindowFromParent(WindowDetail windowDetail)
		{
			var windowController = windowDetail.WindowController;
			windowController.RemoveFromParent();

		}
		/// <summary>
		/// Returns the context of the controller's last child view, cast to a window controller, or
		/// null when it has no children; the cast throws if that context is another type.
		/// </summary>
		ABaseWindowController GetLastSiblingController(ABaseWindowController controller)
		{
			if (controller.ChildCount() > 0 )
			{
				return (ABaseWindowController)controller.GetChildAt(controller.ChildCount() - 1).Context;
			}
			return null;
		}

		/// <summary>
		/// Called back from the controller's opening handler. Open is dispatched after the state
		/// change, so listeners see Opened.
		/// </summary>
		void OnWindowOpened(WindowDetail windowDetail)
		{
			windowDetail.State = WindowDetail.WindowState.Opened;
			_windowEventSignal.Dispatch(WindowEventType.Open, windowDetail);

			UpdateOcclusionStates();
		}

		void OnWindowClosing(WindowDetail windowDetail, Action cleanupWindowAction)
		{
			_windowEventSignal.Dispatch(WindowEventType.Closing, windowDetail);

			windowDetail.WindowController.WindowClosingHandler(cleanupWindowAction);
		}

		/// <summary>
		/// Runs once the closing handler finishes. It detaches the view and moves it to the bottom
		/// of MainUI, so the top-down walks reach live windows first, then pools the stored
		/// instance or destroys any other. Listeners get Closed after occlusion is recomputed, and
		/// get AllClosed with a null detail when no window remains.
		/// </summary>
		void CleanupClosedWindow(WindowDetail windowDetail)
		{
			RemoveWindowFromParent(windowDetail);
			// The window is still Closing at this point, so UpdateFocus already skips it.
			UpdateFocus();

			OpenedWindows.Remove(windowDetail);

			windowDetail.WindowRectTransform.SetAsFirstSibling();

			// Only the stored instance is pooled; any other instance is destroyed.
			if (_preloadedWindows.ContainsValue(windowDetail))
			{
				windowDetail.DisableWindow();
				windowDetail.State = WindowDetail.WindowState.Pooled;
			}
			else
			{
				windowDetail.State = WindowDetail.WindowState.Closed;
				DestroyWindow(windowDetail);
			}

			UpdateOcclusionStates();
			_windowEventSignal.Dispatch(WindowEventType.Closed, windowDetail);

			if (OpenedWindows.Count == 0)
				_windowEventSignal.Dispatch(WindowEventType.AllClosed, null);
		}

		/// <summary>
		/// Dispose is called only when the root GameObject still exists.
		/// </summary>
		void DestroyWindow(WindowDetail windowDetail)
		{
			windowDetail.State = WindowDetail.WindowState.Closed;

			if (windowDetail.RootGameObject != null)
			{
				Destroy(windowDetail.RootGameObject);
				windowDetail.Dispose();
			}
		}
	}

	/// <summary>
	/// One inspector entry that maps a WindowID to its prefab path under PathToPrefabsPrefix and to
	/// how its instances are kept.
	/// </summary>
	[Serializable]
	public class WindowPrefabLink
	{
		public WindowID Type;
		public string PathToPrefab;
		public WindowPreloadSetting Preload;
	}
}
