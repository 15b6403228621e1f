using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace Assets.Scripts.Core.View.Screen
{
	/// <summary>
	/// Knows the current screen and the controller each screen registered (Game.ScreenMgr).
	/// </summary>
	public class ScreenManager
	{
		readonly Dictionary<string, UnityEngine.Object> _controllers = new Dictionary<string, UnityEngine.Object>();

		public string CurrentScreenID { get; private set; }

		/// <summary>
		/// The controller registered for the current screen; null when it has none.
		/// </summary>
		public UnityEngine.Object ActiveSceneController { get; private set; }

		/// <summary>
		/// Dispatched with the new screen id after each change.
		/// </summary>
		public Signal<string> OnScreenChangedSignal { get; } = new Signal<string>();

		/// <summary>
		/// Screen controllers call this in Awake; registering the current screen makes it active at once.
		/// </summary>
		public void RegisterScreen(string screenId, UnityEngine.Object controller)
		{
			_controllers[screenId] = controller;
			if (screenId == CurrentScreenID)
				ActiveSceneController = controller;
		}

		public void ChangeScreen(string screenId)
		{
			CurrentScreenID = screenId;
			_controllers.TryGetValue(screenId, out var controller);
			ActiveSceneController = controller;
			OnScreenChangedSignal.Dispatch(screenId);
		}
	}
}
