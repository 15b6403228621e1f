/*
 * Declares window management: opening by id under a parent, closing by id or detail, and
 * signalling lifecycle events.
 */
using System;
using strange.extensions.signal.impl;

namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	public interface IWindowManager
	{
		Signal<WindowEventType, WindowDetail> OnWindowEventSignal { get; }

		bool CloseWindow(WindowID windowId, object returnValue = null);

		bool CloseWindow(WindowDetail window, object returnValue = null);

		/// <summary>
		/// Context and both callbacks are optional; onClosedCallback receives the window's detail
		/// plus an object value.
		/// </summary>
		WindowDetail OpenWindow(WindowID windowId, WindowDetail parent, 
		object context = null, Action<WindowDetail, object> onClosedCallback = null, Action<WindowDetail> onOpenedCallback = null);
	}

	public enum WindowEventType
	{
		Opening,
		Open,
		Closing,
		Closed,
		AllClosed
	}
}
