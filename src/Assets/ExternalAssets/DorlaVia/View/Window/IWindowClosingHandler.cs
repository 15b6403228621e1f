/*
 * Declares one close hook that receives a closingFinishedCallback action.
 */
using System;

namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	public interface IWindowClosingHandler
	{
		void OnWindowClosed(Action closingFinishedCallback);
	}
}
