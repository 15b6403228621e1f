using System;
using DorlaVia.View.Window.Animation;

namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	/// <summary>
	/// The controller on a window's root object, driven by WindowManager: InitializeWindow once
	/// after loading; on each open PrepareToOpenWindow(context), ShowWindow and the open animation,
	/// then OnWindowOpened at Opened; on each close HideWindow and the close animation, then
	/// OnWindowClosed at Closed or Pooled. Every State or HasFocus change calls OnWindowStateChange.
	/// The controller is the parent view of the AWindowBehaviours under it.
	/// </summary>
	public abstract class ABaseWindowController : ViewEventBehaviour
	{
		internal int _windowDetailID;

		WindowDetail.WindowState _state;
		bool _hasFocus;

		public WindowOccludingView WindowOccludesView;

		/// <summary>
		/// Scales the time of WaitForSecondsWindow waits in this window; 0 pauses them.
		/// </summary>
		public float WindowTimeScale = 1f;

		public bool IsOccluded { get; set; }

		public WindowDetail.WindowState State
		{
			get { return _state; }
			internal set
			{
				var closing = _state == WindowDetail.WindowState.Closing;
				_state = value;
				OnWindowStateChange();
				if (value == WindowDetail.WindowState.Opened)
					OnWindowOpened();
				else if (closing)
					OnWindowClosed();
			}
		}

		public bool HasFocus
		{
			get { return _hasFocus; }
			internal set
			{
				_hasFocus = value;
				OnWindowStateChange();
			}
		}

		/// <summary>
		/// This window's detail while it is among the opened windows, else null.
		/// </summary>
		public WindowDetail GetOpenedWindowDetail()
		{
			return WindowManager.Instance.GetOpenedWindow(_windowDetailID);
		}

		/// <summary>
		/// Closes this window with no result.
		/// </summary>
		public void CloseWindow()
		{
			WindowManager.Instance.CloseWindow(GetOpenedWindowDetail());
		}

		protected internal virtual void InitializeWindow()
		{
		}

		protected internal virtual void PrepareToOpenWindow(object context)
		{
		}

		protected internal virtual void ShowWindow()
		{
			ShowChildViews();
		}

		protected internal virtual void HideWindow()
		{
			HideChildViews();
		}

		protected internal virtual void OnWindowOpened()
		{
		}

		protected internal virtual void OnWindowClosed()
		{
		}

		protected internal virtual void OnWindowStateChange()
		{
		}

		/// <summary>
		/// Runs before the window is activated; the open animation itself starts from the closed pose.
		/// </summary>
		internal void WindowWillOpen()
		{
		}

		internal void WindowOpeningHandler(Action onOpened)
		{
			ShowWindow();
			var animation = GetComponent<WindowAnimationController>();
			if (animation != null)
				animation.StartOpenAnimation(onOpened);
			else
				onOpened();
		}

		internal void WindowClosingHandler(Action onClosed)
		{
			HideWindow();
			var animation = GetComponent<WindowAnimationController>();
			if (animation != null)
				animation.StartCloseAnimation(onClosed);
			else
				onClosed();
		}

		internal void WindowClosingImmediatelyHandler(Action onClosed)
		{
			HideWindow();
			onClosed();
		}
	}
}
