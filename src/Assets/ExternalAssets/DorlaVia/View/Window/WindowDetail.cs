using System;
using Assets.Scripts.WindowsV2.ShopWindow;
using UnityEngine;

namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	/// <summary>
	/// One loaded window instance: its id, objects, controller, state and open/close callbacks.
	/// </summary>
	public class WindowDetail
	{
		public enum WindowState
		{
			Undefined,
			Closed,
			Opening,
			Opened,
			Closing,
			Pooled
		}

		// Shared by all windows, so ids run 1, 2, 3... across windows.
		static int _lastUniqueId;

		WindowState _state;

		public WindowDetail(WindowID windowId, GameObject rootGameObject)
		{
			WindowId = windowId;
			RootGameObject = rootGameObject;
			WindowController = rootGameObject.GetComponent<ABaseWindowController>();
			UniqueID = ++_lastUniqueId;
		}

		public WindowID WindowId { get; private set; }

		public int UniqueID { get; private set; }

		public GameObject RootGameObject { get; private set; }

		public RectTransform WindowRectTransform { get; set; }

		public ABaseWindowController WindowController { get; private set; }

		/// <summary>
		/// Called when the window reaches Opened.
		/// </summary>
		public Action<WindowDetail> OnOpened { get; set; }

		/// <summary>
		/// Called with the window and its WindowResult when a close ends (Closed or Pooled).
		/// </summary>
		public Action<WindowDetail, object> OnClosed { get; set; }

		public object WindowResult { get; set; }

		public bool HasFocus
		{
			get { return WindowController.HasFocus; }
			set { WindowController.HasFocus = value; }
		}

		/// <summary>
		/// The controller sees each new state before the callbacks run; setting the same state again does nothing.
		/// </summary>
		public WindowState State
		{
			get { return _state; }
			set
			{
				if (_state == value)
					return;

				var closing = _state == WindowState.Closing;
				_state = value;
				WindowController.State = value;

				if (value == WindowState.Opened && OnOpened != null)
					OnOpened(this);
				else if (closing && OnClosed != null)
					OnClosed(this, WindowResult);
			}
		}

		/// <summary>
		/// Opens the shop on the given tab as a child window of this one.
		/// </summary>
		public void ShowShop(ShopWindowController.Tab tab)
		{
			WindowManager.Instance.OpenWindow(WindowID.ShopWindow, this, tab);
		}

		public void DisableWindow()
		{
			RootGameObject.SetActive(false);
		}

		/// <summary>
		/// Drops the references of a destroyed window.
		/// </summary>
		public void Dispose()
		{
			RootGameObject = null;
			WindowRectTransform = null;
			WindowController = null;
			OnOpened = null;
			OnClosed = null;
		}
	}
}
