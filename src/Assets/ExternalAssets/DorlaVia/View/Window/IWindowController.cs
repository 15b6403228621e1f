/*
 * Declares the internal window-view contract: it holds a WindowDetail, closes with or without a
 * result, receives animation-finished notifications, and shows or hides.
 */
using System;
using strange.extensions.signal.impl;

namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	internal interface IWindowController : IViewEventBehavior
	{
		WindowDetail WindowDetail { get; set; }

		void OnWindowClosed(Action closingFinishedCallback);
		void CloseWindow(object result);
		void CloseWindow();
		void OnWindowCloseAnimationFinished();
		void OnWindowOpenAnimationFinished();

		void Hide();
		void Show();
	}
}
