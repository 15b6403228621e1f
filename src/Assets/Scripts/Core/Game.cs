using Assets.Scripts.Core.View.Screen;
using Assets.Scripts.Windows.Extensions;
using DorlaVia.Utils;
using strange.extensions.signal.impl;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// The game's root object: it holds the match maker, the window shortcuts and the screen manager.
	/// </summary>
	public class Game : Singleton<Game>
	{
		PhotonManager _photonMM;
		readonly WindowExtensions _windowExt = new WindowExtensions();
		readonly ScreenManager _screenMgr = new ScreenManager();

		/// <summary>
		/// Game events that windows send: event id, enabled, screen id.
		/// </summary>
		public readonly Signal<string, bool, string> OnGameEventSignal = new Signal<string, bool, string>();

		public static PhotonManager PhotonMM
		{
			get { return Instance._photonMM; }
		}

		public static WindowExtensions WindowExt
		{
			get { return Instance._windowExt; }
		}

		public static ScreenManager ScreenMgr
		{
			get { return Instance._screenMgr; }
		}

		public void RegisterMatchMaker(PhotonManager matchMaker)
		{
			_photonMM = matchMaker;
		}
	}
}
